using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon;
using SafeMoveCommon.UndoRedo;
using System;

using System.Collections.Generic;
using System.Linq;

using System.Collections;
using SafeMove2AddIn.GUI.Utilities;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    using UI = ABB.Robotics.RobotStudio.UI;

    /// <summary>
    /// Provides a class that can inherit from this to access the MechanicalUnitGroup easily at the expense of building a MechanicalUnitGroupWpfTreeNode for each leaf of tree.
    /// </summary>
    internal class MechanicalUnitGroupPartWpfTreeNode : UndoableWpfTreeNode, IDisposable, IMechanicalUnitGroupChild
    {
        /// <summary>
        /// Set once at construction.
        /// </summary>
        public MechanicalUnitGroupViewModel MechanicalUnitGroup { get; private set; }

        /// <summary>
        /// Defaults to the group's Robot when the constructor without a mechanism is used.
        /// </summary>
        public MechanismViewModel AssociatedMechanism { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="undoRedoParent">The parent in the tree</param>
        /// <param name="mechanicalUnitGroup">The MechanicalUnitGroup this is kept for easy access</param>
        public MechanicalUnitGroupPartWpfTreeNode(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup) : this(undoRedoParent, mechanicalUnitGroup, mechanicalUnitGroup.Robot)
        {

        }

        public MechanicalUnitGroupPartWpfTreeNode(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, MechanismViewModel associatedMechanism) : base(undoRedoParent)
        {
            AssociatedMechanism = associatedMechanism;
            MechanicalUnitGroup = mechanicalUnitGroup;
        }

        /// <summary>
        /// Disposes every disposable child, then empties Children; children that are not disposable
        /// are only removed.
        /// </summary>
        public virtual void Dispose()
        {
            if (Children != null)
            {
                foreach(UI.WpfTreeNode node in Children)
                {
                    if(node is IDisposable)
                    {
                        ((IDisposable)node).Dispose();
                    }
                }
                Children.Clear();
            }
        }

        /// <summary>
        /// Removes items from the Children collection
        /// </summary>
        protected void RemoveChildren<T>(IEnumerable<T> items)
        {
            foreach(T item in items)
            {
                Children.Remove(item);
            }
        }

        /// <summary>
        /// Adds items to the Children collection
        /// </summary>
        protected void AddChildren<T>(IEnumerable<T> items) where T : UI.WpfTreeNode
        {
            // Items are appended in enumeration order.
            foreach (T item in items)
            {
                Children.Add(item);
            }
        }
    }
}
