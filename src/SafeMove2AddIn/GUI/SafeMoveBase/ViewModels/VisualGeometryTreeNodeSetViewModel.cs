/*
 * Collection view model that also exposes its children as a SafeFunctionSet through Items, which
 * satisfies IHasSafeFunctionSet. The constructors forward to the collection base. The
 * initialization override stores the set before base initialization runs.
 */
using System;
using SafeMoveCommon.Collections;
using System.Windows.Media;
using ABB.Robotics.RobotStudio.UI;
using SafeMove2AddIn.GUI.ViewModels;
using SafeMoveCommon;
using SafeMoveCommon.UndoRedo;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// This view model exposes it's collection of view models through a set.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class VisualGeometryTreeNodeSetViewModel<T> : VisualGeometryTreeNodeCollectionViewModel<T>, IHasSafeFunctionSet<T>
                where T : WpfTreeNode, IVisualGeometryViewModel, IDisposable, ISafeFunctionSetItem
    {
        /// <summary>
        /// The items.
        /// </summary>
        public SafeFunctionSet<T> Items
        {
            get;
            private set;
        }

        public VisualGeometryTreeNodeSetViewModel(IUndoableObject undoRedoParent)
            : base(undoRedoParent)
        {
        }

        public VisualGeometryTreeNodeSetViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, SafeFunctionSet<T> set)
            : base(undoRedoParent, mechanicalUnitGroup, set)
        {
        }

        public VisualGeometryTreeNodeSetViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, SafeFunctionSet<T> set, string caption, ImageSource image)
            : base(undoRedoParent, mechanicalUnitGroup, set, caption, image)
        {
        }

        protected override void InitializeConfigurationCategory(MechanicalUnitGroupViewModel mechanicalUnitGroup, NotificationEnumerable<T> list)
        {
            // Constructors that take a collection accept only a SafeFunctionSet, so the cast holds
            // for sets supplied through them. Items is set before the base call so that it is
            // ready during base initialization.
            this.Items = (SafeFunctionSet<T>)list;
            base.InitializeConfigurationCategory(mechanicalUnitGroup, list);
        }
    }
}
