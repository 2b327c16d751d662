/*
 * Mirrors a notifying collection of tree nodes as the children of one tree node. Initialisation
 * stores the list, subscribes to its Added and Removed events and adds the items it already holds.
 * Every change to Children is marshalled to the UI thread and waited for. Children are shown
 * sorted by text and start expanded, and disposing the node also disposes each child.
 */
namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    using ABB.Robotics.RobotStudio.UI;
    using SafeMoveCommon.Collections;
    using SafeMoveCommon.Events;
    using SafeMoveCommon.Extensions;
    using SafeMoveCommon.UndoRedo;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;

    internal abstract class TreeNodeCollectionViewModel<T> : UndoableWpfTreeNode, IDisposable, IMechanicalUnitGroupChild where T : WpfTreeNode, IDisposable
    {
        /// <summary>
        /// Null until InitializeConfigurationCategory runs, as is MechanicalUnitGroup, so the
        /// single-argument constructor leaves both unset.
        /// </summary>
        protected NotificationEnumerable<T> List { get; private set; }

        public MechanicalUnitGroupViewModel MechanicalUnitGroup
        {
            get; private set;
        }

        public TreeNodeCollectionViewModel(IUndoableObject globalUndoRedoContext) : base(globalUndoRedoContext)
        {
            this.StartExpanded = true;
            this.Children.DisplayOrder = DisplayOrder.Text;
        }

        public TreeNodeCollectionViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, NotificationEnumerable<T> list) :
            this(undoRedoParent)
        {
            this.InitializeConfigurationCategory(mechanicalUnitGroup, list);
        }

        /// <summary>
        /// Every child is cast to T before being disposed, so a child of another type causes an
        /// InvalidCastException. Children are cleared only after all of them are disposed.
        /// </summary>
        public virtual void Dispose()
        {
            if (this.Children != null)
            {
                foreach (var node in this.Children)
                {
                    ((T)node).Dispose();
                }
                this.Children.Clear();
            }
        }

        /// <summary>
        /// Returns an empty string instead of any text.
        /// </summary>
        public override string ToString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Runs from the constructor, so an override executes before the derived constructor's
        /// body.
        /// </summary>
        protected virtual void InitializeConfigurationCategory(MechanicalUnitGroupViewModel mechanicalUnitGroup, NotificationEnumerable<T> list)
        {
            this.MechanicalUnitGroup = mechanicalUnitGroup;

            this.List = list;
            // The handlers are hooked up before the initial add, so items added to the list later
            // also reach the tree.
            list.Added += (o, a) => this.Add(a.Items);
            list.Removed += (o, a) => this.Remove(a.Items);

            this.Add(list);
        }

        protected virtual void Add(IEnumerable<T> viewModels)
        {
            // waitForExecution is true, so the caller waits until the children are updated on the
            // UI thread.
            Application.Current.Dispatcher.RunActionInMainThread(() =>
            {
                foreach (var viewModel in viewModels)
                {
                    this.Children.Add(viewModel);
                }
            }, waitForExecution: true);
        }

        protected virtual void Remove(IEnumerable<T> viewModels)
        {
            Application.Current.Dispatcher.RunActionInMainThread(() =>
            {
                foreach (var viewModel in viewModels)
                {
                    this.Children.Remove(viewModel);
                }
            }, waitForExecution: true);
        }
    }
}
