/*
 * A DataTemplateSelector for XCard items. It looks up "NoteTemplate" from the container's
 * resources when the card type is "note", and "CardTemplate" for "card" or any other type.
 */
using TallaTec.Database.Xml;
using System.Windows;
using System.Windows.Controls;

namespace TallaTec
{
    public class ViewCardTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement && item != null && item is XCard)
            {
                var card = (XCard)item;
                var res = container as FrameworkElement;
                switch (card.Type)
                {
                    case "note":
                        return res.FindResource("NoteTemplate") as DataTemplate;
                    case "card":
                    // Any type other than "note", including null, falls through to the card
                    // template.
                    default:
                        return res.FindResource("CardTemplate") as DataTemplate;
                }
            }
            // Returning null for non-XCard items, null items or non-FrameworkElement containers
            // selects no template here.
            return null;
        }
    }

}
