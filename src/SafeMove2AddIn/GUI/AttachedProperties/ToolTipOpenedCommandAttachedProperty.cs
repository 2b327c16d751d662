/*
 * An attached property that runs a command when an element's tooltip opens. Setting the property
 * hooks the element's ToolTipOpening event, clearing it unhooks it, and the handler reads the
 * current command back from the element.
 */
using SafeMoveCommon.GUI;
using System.Windows;
using System.Windows.Controls;

namespace SafeMove2AddIn.GUI.AttachedProperties
{
	class ToolTipOpenedCommandAttachedProperty : DependencyObject
	{
		public static readonly DependencyProperty ToolTipOpenedCommandProperty =
			 DependencyProperty.RegisterAttached("ToolTipOpenedCommand", typeof(Command),
			 typeof(ToolTipOpenedCommandAttachedProperty), new FrameworkPropertyMetadata(null,
				  FrameworkPropertyMetadataOptions.AffectsRender, OnToolTipOpenedCommandChanged));

		public static void SetToolTipOpenedCommand(DependencyObject element, Command model)
		{
			element.SetValue(ToolTipOpenedCommandProperty, model);
		}

		public static Command GetToolTipOpenedCommand(DependencyObject element)
		{
			return (Command)element.GetValue(ToolTipOpenedCommandProperty);
		}

		/// <summary>
		/// The old handler is removed before the new one is added, so replacing one command with
		/// another leaves a single subscription; elements that are not FrameworkElements are
		/// ignored.
		/// </summary>
		private static void OnToolTipOpenedCommandChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
			FrameworkElement elem = depObj as FrameworkElement;
			if (elem == null)
				return;
			if (e.OldValue != null)
			{
				elem.ToolTipOpening -= Elem_ToolTipOpening;
			}
			if (e.NewValue != null)
			{
				elem.ToolTipOpening += Elem_ToolTipOpening;
			}
		}

		private static void Elem_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			DependencyObject obj = sender as DependencyObject;
			if (obj == null)
				return;
			Command cmd = GetToolTipOpenedCommand(obj);
			// The stored command must be a Command<object>, and the element itself is passed to
			// CanExecute and Execute.
			if (cmd != null && ((Command<object>)cmd).CanExecute(sender))
			{
				((Command<object>)cmd).Execute(sender);
			}
		}
	}
}
