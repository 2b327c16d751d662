/*
 * Keeps a WPF tree's node selection in step with the shared SafeMoveSelection and shows the
 * current mechanical unit group in bold. Selecting or deselecting a node writes to
 * SafeMoveSelection. Its SelectionChanged event then returns here to refresh the affected nodes
 * and objects through SyncContext and to raise PropertyChanged for SelectedNode. Selection is not
 * stored locally: IsNodeSelected and GetSelectedObjects compare against
 * SafeMoveSelection.SelectedObject, with each node's Tag standing for its object. Group changes
 * from MechanicalUnitGroupSelectionManager invalidate the old and new group nodes so
 * GetNodeFontWeight recomputes their weight.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.UI;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace SafeMove2AddIn.GUI.ViewModels
{
    class SafeMoveTreeModel<TMechanicalUnitGroup> : WpfTreeModel, INotifyPropertyChanged
        where TMechanicalUnitGroup : MechanicalUnitGroupViewModel
    {
        Brush selectedBrush = new SolidColorBrush(Color.FromRgb(28, 107, 0));

        public WpfTreeNode SelectedNode
        {
            get
            {
                // Returns null when nothing is selected, otherwise only the first of several
                // selected nodes.
                if (SelectedNodes == null || !SelectedNodes.Any())
                    return null;
                return SelectedNodes.First();
            }
        }

        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (o, a) => { };

        public SafeMoveTreeModel()
        {
            NodePropertyChanged += WpfTreeModelEx_NodePropertyChanged;
            ExpandRootNodes = false;
            SafeMoveSelection.SelectionChanged += SelectedObject_Changed;
            MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.SelectedMechanicalUnitGroupChanged += (o, a) =>
            {
                // Both nodes are redrawn: the old group loses bold and the new one gains it.
                if (a.PreviousSelected != null)
                    InvalidateNode(a.PreviousSelected);
                if (a.NewlySelected != null)
                    InvalidateNode(a.NewlySelected);
            };
        }

        protected override void ContextMenu(int x, int y)
        {
            var selectedObject = SafeMoveSelection.SelectedObject;
            if (selectedObject == null)
                return;

            // The only item passed to the context menu is the selected object's runtime class
            // name; a selected object of class Foo gives "Foo".
            var controllerFamily = selectedObject.GetType().Name;
            var items = new object[] { controllerFamily };
            UIEnvironment.ShowContextMenu(items, x, y);
        }

        public override IEnumerable<object> GetSelectedObjects()
        {
            // If no node matches, the bare selected object is returned in a one-element array,
            // which holds null when nothing is selected.
            var selectedNodes = Root.Descendants(SafeMoveSelection.SelectedObject);
            if (selectedNodes.Any())
                return selectedNodes;
            else
                return new[] { SafeMoveSelection.SelectedObject };
        }

        protected override FontWeight GetNodeFontWeight(object obj)
        {
            // The is-check comes before the cast, and == on this class-constrained type compares
            // references, so only the exact current group instance is bold.
            if (obj != null && obj is TMechanicalUnitGroup && (TMechanicalUnitGroup)obj == MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.SelectedMechanicalUnitGroup)
                return FontWeights.Bold;
            return FontWeights.Normal;
        }

        protected override bool IsNodeSelected(object obj)
        {
            // Callers may pass either a tree node or the object itself; a node is replaced by its
            // Tag before comparing.
            var node = obj as WpfTreeNode;
            if (node != null)
            {
                obj = node.Tag;
            }

            // Compares references, so an equal but distinct object does not count as selected.
            return obj != null && obj == SafeMoveSelection.SelectedObject;
        }

        protected override void ClearSelection()
        {
            SafeMoveSelection.ClearSelection(SelectionReason.Unknown);
        }

        protected override void SetNodeSelected(object obj, bool selected)
        {
            var node = obj as WpfTreeNode;
            if (node != null)
            {
                obj = node.Tag;
            }

            // Untagged nodes have no object behind them and are ignored.
            if (obj == null)
                return;

            // Deselecting clears the shared selection only when this object is the current one, so
            // a stale node cannot wipe another object's selection.
            if (selected)
            {
                SafeMoveSelection.SetSelection(obj, SelectionReason.Selection);
            }
            else
            {
                // remove current selection
                if (SafeMoveSelection.SelectedObject == obj)
                    SafeMoveSelection.ClearSelection(SelectionReason.Selection);
            }
        }

        void SelectedObject_Changed(object sender, SelectionChangedEventArgs e)
        {
            // update all node selection indicators between items
            var treeNodes = ((WpfTreeNode)Root).Descendants(n => n.Tag == e.NewSelectedObject).Union(
                ((WpfTreeNode)Root).Descendants(n => n.Tag == e.PreviousSelectedObject)).ToArray();

            // Nodes are gathered at once, but the visual update is deferred through SyncContext.
            SyncContext.Post(state =>
            {
                foreach (var treeNode in treeNodes)
                {
                    // The flag is true whenever the change did not come from tree selection, e.g.
                    // SelectionReason.Unknown from the violation handler.
                    OnSelectionStateChanged(treeNode, e.Reason != SelectionReason.Selection);
                }
                // The selected objects themselves are notified as well as their nodes.
                if (e.NewSelectedObject != null)
                    OnSelectionStateChanged(e.NewSelectedObject, e.Reason != SelectionReason.Selection);
                if (e.PreviousSelectedObject != null)
                    OnSelectionStateChanged(e.PreviousSelectedObject, e.Reason != SelectionReason.Selection);

                PropertyChanged(this, new PropertyChangedEventArgs("SelectedNode"));
            }, null);

        }

        private void WpfTreeModelEx_NodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Selection made directly on a node also refreshes bindings to SelectedNode.
            if (e.PropertyName.Equals("IsSelected"))
            {
                PropertyChanged(this, new PropertyChangedEventArgs("SelectedNode"));
            }
        }
    }
}
