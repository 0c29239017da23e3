/*
 * Picks the WPF data template for an edit-card list item by looking up a resource on the
 * container, based on the wrapped card's type.
 */
using System.Windows;
using System.Windows.Controls;
using TallaTec.Models;

namespace TallaTec {
  public class EditCardTemplateSelector : DataTemplateSelector {
    public override DataTemplate? SelectTemplate(object? item, DependencyObject? container) {
      if(container is FrameworkElement element && item != null && item is EditCardModel.CardAdapter cardAdapter) {
        switch(cardAdapter.Card.Type) {
        case "card":       return element.FindResource("CardTemplate") as DataTemplate;
        case "note":       return element.FindResource("NoteTemplate") as DataTemplate;
        // Any type other than "card" or "note", including null, falls back to the card template.
        default:           return element.FindResource("CardTemplate") as DataTemplate;
        }
      }

      return null;
    }
  }
}
