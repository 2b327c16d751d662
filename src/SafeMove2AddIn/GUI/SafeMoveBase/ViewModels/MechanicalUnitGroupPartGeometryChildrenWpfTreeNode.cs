/*
 * Tree node for one part of a mechanical unit group whose geometry and label visibility are worked
 * out from its children. Reading either flag returns true if any child is visible. Writing a flag
 * pushes the value to the children and then raises both the property change and the matching
 * event. The constructors forward to the base node, with or without an associated mechanism.
 */
using System;
using SafeMove2AddIn.GUI.ViewModels;
using SafeMoveCommon.UndoRedo;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    internal class MechanicalUnitGroupPartGeometryChildrenWpfTreeNode : MechanicalUnitGroupPartWpfTreeNode, IVisualGeometryViewModel
    {
        #region IVisualGeometryViewModel Members

        public bool IsGeometryVisible
        {
            get
            {
                return this.IsAnyChildGeometryVisible();
            }
            set
            {
                this.SetChildGeometryVisible(value);
                this.RaiseGeometryVisibilityChanged();
            }
        }

        /// <summary>
        /// The empty delegate lets the event be raised without a null check when nobody has
        /// subscribed.
        /// </summary>
        public event EventHandler GeometryVisibilityChanged = delegate { };

        public bool IsLabelVisible
        {
            get
            {
                return this.IsAnyChildLabelVisible();
            }
            set
            {
                this.SetChildLabelVisible(value);
                this.RaiseLabelVisibilityChanged();
            }
        }

        /// <summary>
        /// Public so that callers can refresh the aggregated flag after a child's visibility
        /// changes. It notifies bindings first and event listeners second.
        /// </summary>
        public void RaiseGeometryVisibilityChanged()
        {
            this.OnPropertyChanged("IsGeometryVisible");
            this.GeometryVisibilityChanged(this, EventArgs.Empty);
        }
        public void RaiseLabelVisibilityChanged()
        {
            this.OnPropertyChanged("IsLabelVisible");
            this.LabelVisibilityChanged(this, EventArgs.Empty);
        }

        public event EventHandler LabelVisibilityChanged = delegate { };

        #endregion

        public MechanicalUnitGroupPartGeometryChildrenWpfTreeNode(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup)
            : base(undoRedoParent, mechanicalUnitGroup)
        {
        }

        public MechanicalUnitGroupPartGeometryChildrenWpfTreeNode(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, MechanismViewModel associatedMechanism)
            : base(undoRedoParent, mechanicalUnitGroup, associatedMechanism)
        {
        }
    }
}
