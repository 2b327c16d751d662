/*
 * A multi-binding converter that reports whether a signal may be attached to a connection.
 */
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Activation;
using System;
using System.Windows;
using System.Windows.Data;

namespace SafeMove2AddIn.GUI.Converters
{
	class SignalIsEnabledConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Expects the signal at index 0 and the connection at index 1; if either is null or of
			// the wrong type, the result is false.
			ISignalBase signal = values[0] as ISignalBase;
			ISignalConnectionBase connection = values[1] as ISignalConnectionBase;
			if(signal == null || connection == null)
			{
				return false;
			}
			return !signal.IsFull && connection.IsSignalCompatible(signal);
		}

		/// <summary>
		/// Throws, so the converter only works in one-way bindings.
		/// </summary>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
