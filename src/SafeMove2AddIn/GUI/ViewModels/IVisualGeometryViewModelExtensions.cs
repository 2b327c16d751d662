/*
 * Extension methods that let a tree node show or hide the geometry and labels of its children that
 * implement IVisualGeometryViewModel, and forward those children's visibility events to a parent.
 * Children of other types are skipped by every method.
 */
using System;
using System.Linq;
using ABB.Robotics.RobotStudio.UI;
using SafeMove2AddIn.GUI.ViewModels;

namespace SafeMove2AddIn.GUI.ViewModels
{
    static class IVisualGeometryViewModelExtensions
    {
        #region WpfTreeNode extensions

        /// <summary>
        /// Returns false when no child implements the interface or none has visible geometry.
        /// </summary>
        public static bool IsAnyChildGeometryVisible(this WpfTreeNode node)
        {
            return node.Children.Where(c => c is IVisualGeometryViewModel).Any(c => (c as IVisualGeometryViewModel).IsGeometryVisible);
        }

        /// <summary>
        /// Sets each geometry child to the same value, whatever its previous state.
        /// </summary>
        public static void SetChildGeometryVisible(this WpfTreeNode node, bool visible)
        {
            foreach (WpfTreeNode child in node.Children.Where(c => c is IVisualGeometryViewModel))
            {
                (child as IVisualGeometryViewModel).IsGeometryVisible = visible;
            }
        }

        public static bool IsAnyChildLabelVisible(this WpfTreeNode node)
        {
            return node.Children.Where(c => c is IVisualGeometryViewModel).Any(c => (c as IVisualGeometryViewModel).IsLabelVisible);
        }

        public static void SetChildLabelVisible(this WpfTreeNode node, bool visible)
        {
            foreach (WpfTreeNode child in node.Children.Where(c => c is IVisualGeometryViewModel))
            {
                (child as IVisualGeometryViewModel).IsLabelVisible = visible;
            }
        }        

        /// <summary>
        /// The node itself must implement IVisualGeometryViewModel, because it is the one whose
        /// events are raised. Any other node throws ArgumentException.
        /// </summary>
        public static void AttachChildrenVisualGeometryListeners(this WpfTreeNode node)
        {
            var asTop = node as IVisualGeometryViewModel;

            if (!(node is IVisualGeometryViewModel))
            {
                throw new ArgumentException("Node has to implement IVisualGeometryViewModel");
            }

            // Only the children present at this moment are hooked. Children added later need
            // AttachChildVisualGeometryListeners.
            AttachChildrenVisualGeometryListeners(asTop, node.Children.Where(c => c is IVisualGeometryViewModel).Cast<IVisualGeometryViewModel>());
        }

        #endregion

        #region IVisualGeometryViewModel extensions

        public static void AttachChildrenVisualGeometryListeners(this IVisualGeometryViewModel node, System.Collections.Generic.IEnumerable<IVisualGeometryViewModel> items)
        {
            foreach (IVisualGeometryViewModel c in items)
            {
                AttachChildVisualGeometryListeners(node, c);
            }
        }

        /// <summary>
        /// A change in either of the child's visibility events raises the matching event on node.
        /// The handlers are anonymous, so they cannot be removed with -=, and each call adds
        /// another pair, which raises node's event once more per change.
        /// </summary>
        public static void AttachChildVisualGeometryListeners(this IVisualGeometryViewModel node, IVisualGeometryViewModel c)
        {
            c.GeometryVisibilityChanged += (o, a) => { node.RaiseGeometryVisibilityChanged(); };
            c.LabelVisibilityChanged += (o, a) => { node.RaiseLabelVisibilityChanged(); };
        }

        #endregion
    }
}
