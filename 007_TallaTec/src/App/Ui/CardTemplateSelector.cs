/*
 * Chooses the card editor template. A CardEditorModel whose card type equals one table string gets
 * one resource template, and every other CardEditorModel gets a second. Any other item, or a
 * container that is not a FrameworkElement, gets null.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.Ui
{
    public sealed class CardTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var frameworkElement = container as FrameworkElement;
            if (frameworkElement != null && item != null && item is CardEditorModel)
            {
                var cardType = (item as CardEditorModel).Card.Type;
                // FindResource searches up from the container and throws if the key is not found,
                // so both resource keys must be reachable from where the item is shown.
                if (cardType == StringTable.Get(-30538325))
                    return frameworkElement.FindResource(StringTable.Get(-30538316)) as DataTemplate;

                return frameworkElement.FindResource(StringTable.Get(-30538359)) as DataTemplate;
            }

            return null;
        }
    }
}
