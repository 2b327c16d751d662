/*
 * Registers an attached property so that XAML can bind a WpfTreeModel onto a WpfTreeView, whose
 * TreeModel is otherwise not bindable.
 */
using System.Windows;
using ABB.Robotics.RobotStudio.UI;
using RobotStudio.API.Internal;

namespace SafeMove2AddIn.GUI.AttachedProperties
{
	public class TreeViewExAttachedProperties : DependencyObject
	{
		public static readonly DependencyProperty BindableTreeModelProperty =
			 DependencyProperty.RegisterAttached("BindableTreeModel", typeof(WpfTreeModel),
			 typeof(TreeViewExAttachedProperties), new FrameworkPropertyMetadata(null,
				  FrameworkPropertyMetadataOptions.AffectsRender, OnBindableTreeModelBindingChanged));

		public static void SetBindableTreeModel(DependencyObject element, WpfTreeModel model)
		{
			element.SetValue(BindableTreeModelProperty, model);
		}

		public static WpfTreeModel GetBindableTreeModel(DependencyObject element)
		{
			return (WpfTreeModel)element.GetValue(BindableTreeModelProperty);
		}

		/// <summary>
		/// The value is copied only when the target is a WpfTreeView; on other elements it is
		/// stored with no effect, and a null new value clears the tree model.
		/// </summary>
		private static void OnBindableTreeModelBindingChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
			var treeView = depObj as WpfTreeView;
			if (treeView != null)
			{
				treeView.TreeModel = e.NewValue as WpfTreeModel;
			}
		}
	}
}
