/*
 * A multi-value converter that flattens several QuantifiedJointInfo<T> bindings into one list of
 * their joints, in the order the values are bound. Convert checks that every value is a
 * QuantifiedJointInfo<>, then calls the private generic merge through reflection, using the T of
 * the first value.
 */
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace SafeMove2AddIn.GUI.Converters
{
	class RotatingAndLinearSeparatedJointsMerger : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// If any value is of another type, the result is null; a null value throws at GetType.
			if (values.Select(v => { return v.GetType(); }).All(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(QuantifiedJointInfo<>)))
			{
				// The method is found by its name string, so renaming MergeQuantifiedJointInfo
				// breaks this call at run time.
				return GetType().GetMethod("MergeQuantifiedJointInfo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
						.MakeGenericMethod(values.First().GetType().GenericTypeArguments).Invoke(this, new object[] { values });
			}
			return null;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		private System.Collections.Generic.IEnumerable<T> MergeQuantifiedJointInfo<T>(System.Collections.Generic.IEnumerable<object> quantifiedJointInfo) where T : class, ISafeFunctionSetItem, IJointInfo
		{
			return quantifiedJointInfo
				 .Cast<QuantifiedJointInfo<T>>()
				 .SelectMany(s => s.Joints)
				 .ToList();
		}
	}
}
