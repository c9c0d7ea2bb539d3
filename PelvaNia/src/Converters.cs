/*
 * Three one-way WPF value converters for bindings: an integer percentage becomes a 0 to 1
 * fraction, a second count becomes a clock-style string, and an error-button flag set becomes a
 * Visibility. Every ConvertBack throws, so these converters only work in one-way bindings.
 */
using System;
using System.Windows;
using System.Windows.Data;
using PelvaNia.Framework;

namespace PelvaNia
{
	internal class PercentageToDoubleConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The value must be a boxed Int32, or the cast throws; 45 becomes 0.45, and the 100.0
			// divisor keeps the division from being integer division.
			return ((Int32)value /100.0);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new Exception("ConvertBack should never be called.");
		}
	}


	internal class SecondsToTimeStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return FormatTime((Int32)value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new Exception("ConvertBack should never be called.");
		}

		/// <summary>
		/// For 3725 seconds the hour part is 1, giving "1:02:05"; for 125 seconds it is 0, giving
		/// "2:05" with no hour field. Minutes are not wrapped at 60 in the short form.
		/// </summary>
		private string FormatTime(int seconds)
		{
			if ((seconds / 3600) > 0)
			{
				return String.Format("{0}:{1:D2}:{2:D2}", (seconds / 3600), ((seconds % 3600) / 60), (seconds % 60));
			}
			else
			{
				return String.Format("{0}:{1:D2}", (seconds / 60), (seconds % 60));
			}
		}

	}

	/// <summary>
	/// Shows an error button when the ErrorButtons value holds the flag given as the parameter.
	/// </summary>
	internal class ErrorButtonsToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// When value is not an ErrorButtons, the check stops early and returns Collapsed
			// without casting parameter. Otherwise parameter must be an ErrorButtons, and any
			// shared bit makes the button visible.
			return (value is ErrorButtons && ((ErrorButtons)value & (ErrorButtons)parameter) != 0) ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new Exception("ConvertBack should never be called.");
		}
	}
}
