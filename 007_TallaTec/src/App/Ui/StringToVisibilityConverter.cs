/*
 * Maps a string to a Visibility value for one-way bindings; ConvertBack always throws
 * NotSupportedException.
 */
namespace App.Ui {
    using System;
    using System.Windows.Data;
    using TallaTec;
    
    
    public sealed class StringToVisibilityConverter : System.Windows.Data.IValueConverter {
        
        public StringToVisibilityConverter() {
        }
        
        /// <summary>
        /// Null is treated like an empty string, and any other non-string value throws. Without the
        /// special parameter, null or empty text gives Collapsed and other text gives Visible. When
        /// the parameter equals that table string, the result is inverted, so "" gives Visible.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (((value is string) == false) 
                        && (value != null)) {
                throw new System.InvalidOperationException(StringTable.ano(-30536491));
            }
            string text = ((string)(value));
            if (((parameter as string) == StringTable.ano(-30535987))) {
                return (string.IsNullOrEmpty(text) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
            }
            if (((text == null) 
                        || (text.Length == 0))) {
                return System.Windows.Visibility.Collapsed;
            }
            return System.Windows.Visibility.Visible;
        }
        
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new System.NotSupportedException();
        }
    }
}
