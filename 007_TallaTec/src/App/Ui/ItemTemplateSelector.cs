/*
 * Picks a data template for Card items by comparing their Type to one string table value and
 * looking up the matching resource from the container; any other item gets null.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.Ui {
    public sealed class ItemTemplateSelector : DataTemplateSelector {
        public override DataTemplate SelectTemplate ( object item, DependencyObject container ) {
            FrameworkElement element = container as FrameworkElement;

            // Returning null when the item is not a Card, or when the container is not a
            // FrameworkElement, leaves the choice to WPF's default.
            if (element != null && item != null && item is Card) {

                string type = ( item as Card ).Type;

                if (type == StringTable.Get( -30538325 )) {
                    // FindResource throws if the key cannot be found, and the as cast yields null
                    // if the resource is not a DataTemplate.
                    return element.FindResource( StringTable.Get( -30538316 ) ) as DataTemplate;
                }

                return element.FindResource( StringTable.Get( -30538359 ) ) as DataTemplate;
            }

            return null;
        }
    }
}
