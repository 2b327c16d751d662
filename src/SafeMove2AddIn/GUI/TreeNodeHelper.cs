/*
 * Walks up the WpfTreeNode parent chain, starting with the given node itself, and returns the
 * nearest node of the requested type.
 */
using System;
using System.CodeDom;
using ABB.Robotics.RobotStudio.UI;

namespace SafeMove2AddIn.GUI
{
	static class TreeNodeHelper
	{
		public static T GetParentOfType<T>(object obj) where T : class
		{
			return (T)GetParentOfType(typeof(T), obj);
		}

		public static object GetParentOfType(Type type, object obj)
		{
			while (true)
			{
				// Returns null once the walk leaves WpfTreeNodes, for example on a null parent
				// above the root.
				if(!(obj is WpfTreeNode))
					return null;

				if (type.IsInstanceOfType(obj))
					return obj;

				obj = ((WpfTreeNode) obj).Parent;
			}
		}
	}
}
