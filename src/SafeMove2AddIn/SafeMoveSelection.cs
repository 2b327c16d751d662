using ABB.Robotics.RobotStudio;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon.Collections;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;

namespace SafeMove2AddIn
{
    internal class SelectionChangedEventArgs
    {
        public object PreviousSelectedObject { get; private set; }
        public object NewSelectedObject { get; private set; }
        public SelectionReason Reason { get; private set; }

        public SelectionChangedEventArgs(object previousSelectedObject, object newSelectedObject, SelectionReason reason)
        {
            this.PreviousSelectedObject = previousSelectedObject;
            this.NewSelectedObject = newSelectedObject;
            this.Reason = reason;
        }
    }

    /// <summary>
    /// Selection of add-in objects, kept apart from RobotStudio's own selection; selecting in one
    /// clears the other.
    /// </summary>
    internal static class SafeMoveSelection
    {
        private static object selectedObject;

        #region Events
        public static event EventHandler<SelectionChangedEventArgs> SelectionChanged = delegate { };
        #endregion

        public static object SelectedObject
        {
            get { return selectedObject; }
        }

        /// <summary>
        /// Determines wether there is a selection.
        /// </summary>
        /// <returns>
        /// True if there is a selection, otherwise false.
        /// </returns>
        public static bool HasSelection
        {
            get { return SelectedObject != null; }
        }

        static SafeMoveSelection()
        {
            // Selecting any object outside this assembly in RobotStudio clears this selection.
            ABB.Robotics.RobotStudio.Selection.SelectedObjects.ObjectAdded += SelectedObjects_ObjectAdded;
        }

        /// <summary>
        /// Sets the selection to the provided value and when needed sends out an event.
        /// </summary>
        /// <param name="newSelection">The new selected object.</param>
        /// <param name="reason">The reason of the change.</param>
        /// <remarks>
        /// The event will only be triggered when the selection actually changes.
        /// </remarks>
        public static void SetSelection(object newSelection, SelectionReason reason = SelectionReason.Unknown)
        {
            // Compared by reference; setting the current object again raises nothing.
            if (newSelection != selectedObject)
            {
                var previousSelectedObject = selectedObject;

                // The collection watch moves to the new selection, and the active mechanical unit
                // group is updated, before SelectionChanged listeners run.
                UnregisterCollectionEvents(previousSelectedObject);

                selectedObject = newSelection;

                RegisterCollectionEvents(newSelection);

                UpdateMechanicalUnitGroupSelection();

                SelectionChanged?.Invoke(null, new SelectionChangedEventArgs(previousSelectedObject, selectedObject, reason));

                if (newSelection != null)
                {
                    // Only a non-null selection clears RobotStudio's selection; clearing here
                    // leaves RobotStudio's selection untouched.
                    ABB.Robotics.RobotStudio.Selection.SelectedObjects.Clear();
                }
            }
        }

        /// <summary>
        /// Clear the currently selected object.
        /// </summary>
        public static void ClearSelection(SelectionReason reason = default(SelectionReason))
        {
            SetSelection(null, reason);
        }

        /// <summary>
        /// Listeners see two SelectionChanged events with the cleared state between them. The
        /// calling thread blocks for 2 seconds in between.
        /// </summary>
        public static void ReloadSelection()
        {
            var selectedObject = SelectedObject;
            ClearSelection();
            Thread.Sleep(2000);
            SetSelection(selectedObject, default(SelectionReason));
        }

        /// <summary>
        /// Updates the mechanical unit group selection in RobotStudio.
        /// </summary>
        private static void UpdateMechanicalUnitGroupSelection()
        {
            if (SelectedObject != null)
            {
                // A controller activates its first group, if any; a group activates itself; a
                // child activates its group unless that is null. Other objects leave the active
                // group unchanged.
                if (SelectedObject is SafetyControllerConfigurationViewModel)
                {
                    var selectedController = (SafetyControllerConfigurationViewModel)SelectedObject;
                    if (selectedController.MechanicalUnitGroups.Any())
                    {
                        selectedController.MechanicalUnitGroups.First().SetAsActiveMechanicalUnitGroup();
                    }
                }
                else if (SelectedObject is MechanicalUnitGroupViewModel)
                {
                    ((MechanicalUnitGroupViewModel)SelectedObject).SetAsActiveMechanicalUnitGroup();
                }
                else if (SelectedObject is IMechanicalUnitGroupChild)
                {
                    var selectedTool = SelectedObject as IMechanicalUnitGroupChild;
                    if (selectedTool.MechanicalUnitGroup != null)
                    {
                        selectedTool.MechanicalUnitGroup.SetAsActiveMechanicalUnitGroup();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the selection when an object from outside this add-in gets selected.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SelectionEventArgs"/> instance containing the event data.</param>
        private static void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
        {
            if (!IsSafeMoveObject(e.SelectionObject))
            {
                ClearSelection();
            }
        }

        /// <summary>
        /// Determines whether the specified object is a safe move object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        ///   <c>true</c> if the specified object is a safe move object; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsSafeMoveObject(object obj)
        {
            // An object counts as the add-in's own when its type is declared in this assembly.
            return obj.GetType().Assembly == typeof(SafeMoveSelection).Assembly;
        }

        /// <summary>
        /// Unregisters the collection events.
        /// </summary>
        private static void UnregisterCollectionEvents(object previousSelectedObject)
        {
            // Only items inside a containing collection are watched, so that removing them from it
            // clears the selection.
            if (previousSelectedObject is IUndoableCollectionItem previousUndoableItem && previousUndoableItem.ContainingCollection != null)
            {
                previousUndoableItem.ContainingCollection.CollectionChanged -= ContainingCollection_CollectionChanged;
            }
        }

        /// <summary>
        /// Registers the collection events.
        /// </summary>
        /// <param name="newSelection">The new selection.</param>
        private static void RegisterCollectionEvents(object newSelection)
        {
            if (newSelection is IUndoableCollectionItem newSelectedUndoableItem && newSelectedUndoableItem.ContainingCollection != null)
            {
                newSelectedUndoableItem.ContainingCollection.CollectionChanged += ContainingCollection_CollectionChanged;
            }
        }

        /// <summary>
        /// Scans the collection by reference. If the selected object is gone, the handler detaches
        /// and the selection is cleared.
        /// </summary>
        private static void ContainingCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var collection = sender as INotifyCollectionChanged;

            if (selectedObject != null)
            {
                if (sender is IEnumerable enumerableCollection)
                {
                    var stillExists = false;
                    foreach (var item in enumerableCollection)
                    {
                        if (item == selectedObject)
                        {
                            stillExists = true;
                            break;
                        }
                    }
                    if (!stillExists)
                    {
                        collection.CollectionChanged -= ContainingCollection_CollectionChanged;
                        ClearSelection();
                    }
                }
            }
            else if (collection != null)
            {
                collection.CollectionChanged -= ContainingCollection_CollectionChanged;
            }
        }
    }
}
