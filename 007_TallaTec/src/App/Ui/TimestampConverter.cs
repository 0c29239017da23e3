/*
 * A one-way WPF converter that turns milliseconds since the Unix epoch into display text: a
 * localized label from the binding parameter, then the local time. A zero value shows as empty
 * text.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace App.Ui
{
	/// <summary>
	/// Converts time in milliseconds from January 1, 1970 (midnight UTC/GMT)
	/// to a user-displayable string.
	/// </summary>
	public sealed class TimestampConverter : IValueConverter
	{
		public object Convert(object value , Type targetType , object parameter , System.Globalization.CultureInfo culture)
		{
			// Both a long value and a string parameter are required; anything else throws instead
			// of showing a fallback.
			if (!(value is long))
				throw new InvalidOperationException(StringTable.Get(-30536694));

			if (!(parameter is string))
				throw new InvalidOperationException(StringTable.Get(-30536604));

			long date = (long)value;

			if( date == 0 )
				return string.Empty;

			// For example, 86400000 ms becomes 2 January 1970 00:00 UTC, which is then shifted to
			// local time.
			DateTime start = new DateTime(1970 , 1 , 1 , 0 , 0 , 0 , System.DateTimeKind.Utc) +
				TimeSpan.FromMilliseconds(date);

			return string.Format(StringTable.Get(-30524261) , Localizer.Get(parameter as string) , start.ToLocalTime().ToString(StringTable.Get(-30524217)));
		}

		public object ConvertBack(object value , Type targetType , object parameter , System.Globalization.CultureInfo culture)
		{
			// Display only; converting back tells the binding there is no value.
			return DependencyProperty.UnsetValue;
		}
	}
}
