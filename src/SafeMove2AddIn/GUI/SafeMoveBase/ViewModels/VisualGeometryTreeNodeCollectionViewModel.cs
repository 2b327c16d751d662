/*
 * Collection tree node over child view models whose geometry and label visibility are worked out
 * from those children. Add hands items to the base, attaches visibility listeners to the new
 * children and re-raises both flags. Remove hands items to the base and re-raises both flags. The
 * constructor that takes a caption also sets the node's text, tag and image. Derived list and set
 * view models override InitializeConfigurationCategory to keep a typed reference to the
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ABB.Robotics.RobotStudio.UI;
using SafeMove2AddIn.GUI.ViewModels;
using SafeMoveCommon.Collections;
using SafeMoveCommon.UndoRedo;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    internal class VisualGeometryTreeNodeCollectionViewModel<T> : TreeNodeCollectionViewModel<T>, IVisualGeometryViewModel
        where T : WpfTreeNode, IVisualGeometryViewModel, IDisposable
    {
        #region IVisualGeometryViewModel Members

        public bool IsGeometryVisible
        {
            get
            {
                // True if any child's geometry is visible, so a mixed set of children reads as
                // visible.
                return this.IsAnyChildGeometryVisible();
            }
            set
            {
                // Writing the flag applies it to all children before notifying, so listeners see
                // the new child state.
                this.SetChildGeometryVisible(value);
                this.RaiseGeometryVisibilityChanged();
            }
        }

        /// <summary>
        /// The empty delegate lets the event be raised with no subscribers.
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

        public VisualGeometryTreeNodeCollectionViewModel(IUndoableObject undoRedoParent)
            : base(undoRedoParent)
        {
        }

        public VisualGeometryTreeNodeCollectionViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, NotificationEnumerable<T> list)
            : base(undoRedoParent, mechanicalUnitGroup, list)
        {
        }

        public VisualGeometryTreeNodeCollectionViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, NotificationEnumerable<T> list, string caption, ImageSource image)
            : base(undoRedoParent, mechanicalUnitGroup, list)
        {
            this.Text = caption;
            this.Tag = this;
            this.Image = image;
        }

        /// <summary>
        /// Only forwards to the base. It exists so that derived classes can override it and capture
        /// the collection before base initialization runs.
        /// </summary>
        protected override void InitializeConfigurationCategory(MechanicalUnitGroupViewModel mechanicalUnitGroup, NotificationEnumerable<T> list)
        {
            base.InitializeConfigurationCategory(mechanicalUnitGroup, list);
        }

        protected override void Add(IEnumerable<T> viewModels)
        {
            base.Add(viewModels);
            // The cast always succeeds because T is constrained to IVisualGeometryViewModel. The
            // listeners let changes in a child's visibility reach this node.
            this.AttachChildrenVisualGeometryListeners(viewModels.Cast<IVisualGeometryViewModel>());
            // Adding children can change the any-child-visible result, so both flags are
            // re-announced.
            this.RaiseGeometryVisibilityChanged();
            this.RaiseLabelVisibilityChanged();
        }

        protected override void Remove(IEnumerable<T> viewModels)
        {
            base.Remove(viewModels);
            // Removing children can also change the aggregated result. For example, removing the
            // only visible child turns it false.
            this.RaiseGeometryVisibilityChanged();
            this.RaiseLabelVisibilityChanged();
        }
    }
}
