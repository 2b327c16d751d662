/*
 * Specialises the tree-node collection for a mutable NotificationList and exposes that same list
 * as Items, so callers can add and remove nodes that the tree then mirrors.
 */
namespace SafeMove2AddIn.GUI.ViewModels
{
    using ABB.Robotics.RobotStudio.UI;
    using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
    using SafeMove2AddIn.GUI.Translation;
    using SafeMove2AddIn.Images;
    using SafeMoveCommon.Collections;
    using SafeMoveCommon.UndoRedo;
    using System;
    internal class TreeNodeListViewModel<T> : TreeNodeCollectionViewModel<T> where T : WpfTreeNode, IDisposable
    {
        public NotificationList<T> Items { get; private set; }

        public TreeNodeListViewModel(IUndoableObject undoRedoParent) :
            base(undoRedoParent)
        {

        }

        /// <summary>
        /// The NotificationList parameter type ensures the cast in InitializeConfigurationCategory
        /// succeeds when this constructor is used.
        /// </summary>
        public TreeNodeListViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, NotificationList<T> list) :
            base(undoRedoParent, mechanicalUnitGroup, list) { }

        protected override void InitializeConfigurationCategory(MechanicalUnitGroupViewModel mechanicalUnitGroup, NotificationEnumerable<T> list)
        {
            // Items is stored before the base initialisation, so it is already set when the
            // existing items are added as children.
            this.Items = (NotificationList<T>)list;
            base.InitializeConfigurationCategory(mechanicalUnitGroup, list);
        }
    }
}
