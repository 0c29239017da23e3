using System;
using System.Windows;
using System.Windows.Data;
using System.Text;
using TallaTec.Properties;
// ReSharper disable RedundantMemberAccessQualifier

// ReSharper disable once CheckNamespace
namespace App.Ui
{
	/// <summary>
	/// Converts card into its subtitle string.
	/// If card is null returns null.
	/// If parameter is "Subtitle" or subtitle setting is 0, returns the card's label names joined;
	/// otherwise returns the login, the first filled text, password or URL field, or the card's URL.
	/// </summary>
	public sealed class CardTitleConverter : IValueConverter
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

			if (parameter as string == "Subtitle" || Settings.Default.CardsSubtitle == 0)
			{
				return JoinLabels(card);
			}

			return GetDisplayName(card);
		}

		public static string JoinLabels(Card card)
		{
			// sorting label names alphabetically
			var labels = AppHost.GetInstance().GetLabelNames(card);
			labels.Sort();

			var builder = new StringBuilder();

			foreach (var label in labels)
			{
				if (builder.Length != 0)
					builder.Append(" ");
				builder.Append(label);
			}

			return builder.ToString();
		}

		// Looking for a sub-title:
		// login, then first filled text, password or URL field, then card's URL
		public static string GetDisplayName(Card card)
		{
			if (card.Login != null)
			{
				return card.Login;
			}

			foreach (var field in card.Fields)
			{
				if (field.HasValue)
				{
					if (field.IsText() || field.IsPassword() || field.IsUrl())
					{
						return field.Value;
					}
				}
			}

			return card.GetUrl();
		}

		///<inheritdoc />
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Вернул UnsetValue, чтоб не изменять значение, если вдруг произойдет такое
			return DependencyProperty.UnsetValue;
		}
	}
}
