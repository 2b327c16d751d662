using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon;
using System;

using System.Linq;

using SafeMove2AddIn.GUI.Utilities;
using ABB.Robotics.Controllers.ConfigurationDomain;
using SafeMoveCommon.Collections;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using System.Windows.Controls;

using System.Runtime.CompilerServices;
using SafeMove2AddIn.GUI.Editors;
using SafeMoveCommon.UndoRedo;
using SafeMove2AddIn.GUI.ViewModels;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// Provides a class which can inherit from to implement geometry visibility support. Provides the notification event required by IVisualGeometryViewModel
    /// </summary>
    internal class MechanicalUnitGroupPartGeometryWpfTreeNode : MechanicalUnitGroupPartWpfTreeNode, IVisualGeometryViewModel
    {
        /// <summary>
        /// Called when IsGeometryVisible changes.
        /// </summary>
        public event EventHandler GeometryVisibilityChanged = (object o, EventArgs a) => { };

        /// <summary>
        /// Called when IsLabelVisible changes.
        /// </summary>
        public event EventHandler LabelVisibilityChanged = (object o, EventArgs a) => { };

        /// <summary>
        /// Both start visible in either constructor.
        /// </summary>
        private bool isGeometryVisible;
        private bool isLabelVisible;

        /// <summary>
        /// Gets or sets the visibility of the geometry and raises the GeometryVisibilityChanged event when it changes.
        /// </summary>
        public bool IsGeometryVisible
        {
            get
            {
                return isGeometryVisible;
            }
            set
            {
                // Only a real change notifies: first the derived hook, then the event, then the
                // property change.
                if(isGeometryVisible != value)
                {
                    isGeometryVisible = value;

                    GeometryVisibleChangedInternal();

                    GeometryVisibilityChanged(this, EventArgs.Empty);
                    OnPropertyChanged("IsGeometryVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the label and raises the LabelVisibilityChanged event when it changes.
        /// </summary>
        public bool IsLabelVisible
        {
            get
            {
                return isLabelVisible;
            }
            set
            {
                if(isLabelVisible != value)
                {
                    isLabelVisible = value;

                    LabelVisibilityChangedInternal();

                    LabelVisibilityChanged(this, EventArgs.Empty);
                    OnPropertyChanged("IsLabelVisible");
                }
            }
        }

        /// <summary>
        /// Forces the GetGeometryVisibility changed event to be raised
        /// </summary>
        public void RaiseGeometryVisibilityChanged()
        {
            // Raises even without a change, with the property change first and the event second,
            // the reverse of the setter.
            OnPropertyChanged("IsGeometryVisible");
            GeometryVisibilityChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Forces the LabelVisibility changed event to be raised
        /// </summary>
        public void RaiseLabelVisibilityChanged()
        {
            // Same order as RaiseGeometryVisibilityChanged.
            OnPropertyChanged("IsLabelVisible");
            LabelVisibilityChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MechanicalUnitGroupPartGeometryWpfTreeNode(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup) : base(undoRedoParent, mechanicalUnitGroup)
        {
            isGeometryVisible = true;
            isLabelVisible = true;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MechanicalUnitGroupPartGeometryWpfTreeNode(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, MechanismViewModel associatedMechanism) : base(undoRedoParent, mechanicalUnitGroup, associatedMechanism)
        {
            isGeometryVisible = true;
            isLabelVisible = true;
        }

        /// <summary>
        /// Performs any tree refreshing or updating after the GetGeometryVisibility has been changed
        /// </summary>
        protected virtual void GeometryVisibleChangedInternal()
        {

        }

        /// <summary>
        /// Performs any tree refreshing or updating after the LabelVisibility has been changed
        /// </summary>
        protected virtual void LabelVisibilityChangedInternal()
        {

        }
    }
}
