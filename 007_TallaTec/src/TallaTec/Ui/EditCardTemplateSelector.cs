/*
 * Picks the data template for each item in the card editor. Adapters whose card type is "note" get
 * NoteTemplate; any other type gets CardTemplate. Non-adapter items, null items and containers
 * that are not FrameworkElements get null.
 */
using TallaTec.Ui.Models;
using System.Windows;
using System.Windows.Controls;

namespace TallaTec.Ui {
    public class EditCardTemplateSelector : DataTemplateSelector {
        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            FrameworkElement element = container as FrameworkElement;

            if (element != null && item != null && item is EditCardModel.CardAdapter) {
                EditCardModel.CardAdapter cardAdapter = item as EditCardModel.CardAdapter;

                switch (cardAdapter.Card.Type) {
                case "note":
                    // FindResource searches the container, its ancestors and then the application
                    // resources, and throws if the key is missing.
                    return element.FindResource("NoteTemplate") as DataTemplate;

                case "card":
                default:
                    return element.FindResource("CardTemplate") as DataTemplate;
                }
            }

            return null;
        }
    }
}
