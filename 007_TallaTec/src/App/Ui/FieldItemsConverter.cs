using System;
using System.Windows.Data;
using System.Collections.Generic;
using System.Windows;
// ReSharper disable RedundantMemberAccessQualifier

// ReSharper disable once CheckNamespace
namespace App.Ui
{
	/// <summary>
	/// Converts card into list of field view models
	/// </summary>
	public sealed class FieldItemsConverter : IValueConverter
	{
		///<inheritdoc />
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{	// while initialization
				return null;
			}

			if (!(value is Card card))
			{
				throw new InvalidOperationException("Only card supported by CardListConverter");
			}

			var fields = new List<CardField>(card.Fields);
			var converters = new List<FieldValueView.ValueViewModel>();

			for (var i = 0; i < fields.Count; ++i)
			{
				if (card.IsNew() || fields[i].HasValue)
				{
					converters.Add(FieldValueView.Create(fields[i], i));
				}
			}

			return converters;
		}

		///<inheritdoc />
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Вернул UnsetValue, чтоб не изменять значение, если вдруг произойдет такое
			return DependencyProperty.UnsetValue;
		}
	}
}
