/*
 * Converts a bool or nullable bool into Visible or Collapsed, with an optional inverting
 * parameter. It supports only one-way binding.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Windows.Data;

namespace App.Ui
{
	public sealed class BoolToVisibilityConverter2 : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			bool visible = false;
			if (value is bool)
			{
				visible = (bool)value;
			}
			else
			{
				if (value != null && !(value is bool?))
				{
					throw new InvalidOperationException(StringTable.Get(-30535793));
				}
				// A null value counts as false, so it collapses unless inverted. Any other
				// non-bool type throws.
				visible = ((bool?)value).GetValueOrDefault();
			}
			// A parameter string equal to this table entry flips the result.
			if (parameter as string == StringTable.Get(-30535987))
			{
				visible = !visible;
			}
			if (!visible)
			{
				return Visibility.Collapsed;
			}
			return Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return DependencyProperty.UnsetValue;
		}
	}
}
