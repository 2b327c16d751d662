using ABB.Robotics.RobotStudio.UI;
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace SafeMove2AddIn.GUI.Converters
{
	/// ##
	/// A generic converter that redirects to a quantity param.
	/// ##
	internal class GenericQuantityConverter : IValueConverter
	{
		public RobotStudio.API.Internal.QuantityEx Quantity { get; private set; }

		/// ##
		/// Create a converter that uses the given quantity.
		/// ##        
		public GenericQuantityConverter(RobotStudio.API.Internal.QuantityEx quantity)
		{
			Quantity = quantity;
		}

		/// ##
		/// Convert from value (in SI units) to a string based on user settings.
		/// ##
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (!(value is double))
				return null;
			var rawvalue = (double)value;
			return Quantity.ActiveMeasuringUnit.ConvertFromSIToDisplayString(rawvalue);
		}

		/// ##
		/// Convert value in string representation, based on user settings, not nessecarily in a float/int/etc representation, back to double based on chosen quantfication (should be SI unless changed from linear/angular quantity).
		/// ##
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            if (!(value is string))
                return null;
			return Quantity.ActiveMeasuringUnit.ConvertToSIFromDisplayString((string)value);
		}
	}

	/// ##
	/// Converter to angular values configured by user
	/// Extend GenericQuantityConverter class and 
	/// pass quantity to base constructor as parameter. 
	/// ##
	internal class AngleConverter : GenericQuantityConverter
	{
		public AngleConverter() : base(RobotStudio.API.Internal.QuantityEx.Angle) { }
	}

	/// ##
	/// Converter to linear values configured by user
	/// ##
	internal class LengthConverter : GenericQuantityConverter
	{
		public LengthConverter() : base(RobotStudio.API.Internal.QuantityEx.Length) { }
	}
}
