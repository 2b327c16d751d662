/*
 * A binding converter that passes values through unchanged in both directions but breaks into the
 * debugger on each conversion, so bound values can be inspected.
 */
using System;
using System.Diagnostics;
using System.Windows.Data;
using System.Windows.Markup;

namespace SafeMove2AddIn.GUI.Converters
{
	class BindingDebugConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			Debugger.Break();
			return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			Debugger.Break();
			return value;
		}
	}
}
