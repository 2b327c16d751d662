/*
 * Collection view model that also exposes its children as a NotificationList through Items. The
 * constructors forward to the collection base. The initialization override stores the list before
 * base initialization runs.
 */
using System;
using System.Windows.Media;
using ABB.Robotics.RobotStudio.UI;
using SafeMove2AddIn.GUI.ViewModels;
using SafeMoveCommon.Collections;
using SafeMoveCommon.UndoRedo;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// This view model exposes it's collection of view models through a list.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class VisualGeometryTreeNodeListViewModel<T> : VisualGeometryTreeNodeCollectionViewModel<T> where T : WpfTreeNode, IVisualGeometryViewModel, IDisposable
    {
        /// <summary>
        /// The items.
        /// </summary>
        public NotificationList<T> Items
        {
            get;
            private set;
        }

        public VisualGeometryTreeNodeListViewModel(IUndoableObject undoRedoParent) : base(undoRedoParent)
        {
        }

        public VisualGeometryTreeNodeListViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, NotificationList<T> list) : base(undoRedoParent, mechanicalUnitGroup, list)
        {
        }

        public VisualGeometryTreeNodeListViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, NotificationList<T> list, string caption, ImageSource image)
            : base(undoRedoParent, mechanicalUnitGroup, list, caption, image)
        {
        }

        protected override void InitializeConfigurationCategory(MechanicalUnitGroupViewModel mechanicalUnitGroup, NotificationEnumerable<T> list)
        {
            // Constructors that take a list accept only a NotificationList, so the cast holds for
            // collections supplied through them. Items is assigned before the base call so that it
            // is already available during base initialization.
            this.Items = (NotificationList<T>)list;
            base.InitializeConfigurationCategory(mechanicalUnitGroup, list);
        }
    }
}
