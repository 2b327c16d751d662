/*
 * Routes delete, copy, cut and paste commands for the current SafeMove selection to IEditAction
 * handlers registered for an object's exact runtime type. Lookups use GetType(), so a subclass
 * does not match a handler registered for its base type. Copy keeps the handler's result in one
 * static clipboard slot. Paste climbs from the selection through WpfTreeNode parents to the first
 * object a handler accepts. Delete and paste run through UndoRedoHelper.PerformActionWithUndo
 * under the caller's undo name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.UI;
using ABB.Robotics.RobotStudio.Diagnostics;

using SafeMoveCommon.GUI;
using SafeMoveCommon.UndoRedo;
using SafeMove2AddIn.GUI.SafeMove_1;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

namespace SafeMove2AddIn
{
    static class ClipboardHandler
    {
        /// <summary>
        /// Handlers are kept per exact type in registration order; for delete, copy and paste the
        /// first handler whose CanX check returns true does the work.
        /// </summary>
        private static Dictionary<Type, List<IEditAction>> editActions   = new Dictionary<Type, List<IEditAction>>();


        public static bool IsEditActionRegistered(object obj)
        {
            if (obj == null)
                return false;

            return IsEditActionRegistered(obj.GetType());
        }

        public static bool IsEditActionRegistered(Type type)
        {
            return editActions.ContainsKey(type);
        }

        /// <summary>
        /// A type may collect several handlers, and registering the same handler twice adds it
        /// twice.
        /// </summary>
        public static void RegisterAction(Type type, IEditAction handler)
        {
            List<IEditAction> editActionHandlers;
            if (!editActions.TryGetValue(type, out editActionHandlers))
            {
                editActionHandlers = new List<IEditAction>();
                editActions.Add(type, editActionHandlers);
            }

            editActionHandlers.Add(handler);
        }

        /// <summary>
        /// The argument must be non-null, because GetType() is called on it directly.
        /// </summary>
        public static bool CanDeleteObject(object objectToDelete)
        {
            List<IEditAction> editActionHandlers;
            return editActions.TryGetValue(objectToDelete.GetType(), out editActionHandlers) &&
                   editActionHandlers.Any(a => a.CanDelete(objectToDelete));
        }

        public static bool CanDeleteSelection()
        {
            if (!SafeMoveSelection.HasSelection)
                return false;

            return CanDeleteObject(SafeMoveSelection.SelectedObject);
        }

        /// <summary>
        /// Returns true whenever the type has any handler, even when none passes CanDelete and
        /// nothing is deleted; the selection is still cleared in that case if it was this object.
        /// </summary>
        public static bool Delete(object objectToDelete, string undoName)
        {
            List<IEditAction> editActionHandlers;
            if (editActions.TryGetValue(objectToDelete.GetType(), out editActionHandlers))
            {
                IEditAction action = editActionHandlers.FirstOrDefault(a => a.CanDelete(objectToDelete));
                if (action != null)
                {
                    UndoRedoHelper.PerformActionWithUndo(undoName, delegate
                    {
                        action.Delete(objectToDelete);
                        
                    });
                }

                // Clearing after the delete stops the selection from pointing at the object just
                // removed.
                if (SafeMoveSelection.SelectedObject == objectToDelete)
                    SafeMoveSelection.ClearSelection(SelectionReason.Other);

                return true;
            }

            return false;
        }

        public static bool DeleteSelection(string undoName)
        {
            if (!CanDeleteSelection())
            {
                return false;
            }

            bool result = false;

            // Exceptions from a handler's delete are logged and reported as false instead of
            // reaching the command caller.
            try
            {
                result = Delete(SafeMoveSelection.SelectedObject, undoName);
            }
            catch(Exception e)
            {
                ApplicationLogger.LogException(e);
            }

            return result;
        }

        internal static bool CanCopySelection()
        {
            if (!SafeMoveSelection.HasSelection)
                return false;

            List<IEditAction> editActionHandlers;
            if (editActions.TryGetValue(SafeMoveSelection.SelectedObject.GetType(), out editActionHandlers))
            {
                return editActionHandlers.Any(a => a.CanCopy(SafeMoveSelection.SelectedObject));
            }

            return false;
        }

        internal static void CopySelection()
        {
            if (!SafeMoveSelection.HasSelection)
                return;

            List<IEditAction> editActionHandlers;
            if (editActions.TryGetValue(SafeMoveSelection.SelectedObject.GetType(), out editActionHandlers))
            {
                IEditAction action = editActionHandlers.FirstOrDefault(a => a.CanCopy(SafeMoveSelection.SelectedObject));
                if (action != null)
                {
                    // The previous clipboard content is replaced. It stays until the next copy, so
                    // one copy can be pasted many times.
                    clipboard = action.Copy(SafeMoveSelection.SelectedObject);
                }
            }
        }
        private static object clipboard = null;

        /// <summary>
        /// The reason stays null when there is no selection or the clipboard is empty. Otherwise
        /// TryGetPasteTarget supplies it.
        /// </summary>
        internal static bool CanPaste(out string reason)
        {
            reason = null;

            if (!SafeMoveSelection.HasSelection)
                return false;

            if (clipboard == null)
                return false;

            object target;
            return TryGetPasteTarget(SafeMoveSelection.SelectedObject, out target, out reason);
        }

        internal static bool CanPaste()
        {
            string dummy;
            return CanPaste(out dummy);
        }

        /// <summary>
        /// The target search runs again here, so it follows the current selection. If no target or
        /// handler is found, nothing happens and nothing reports failure.
        /// </summary>
        internal static void Paste(string undoName)
        {
            object pasteTarget;
            string dummy;
            List<IEditAction> editActionHandlers;
            if (TryGetPasteTarget(SafeMoveSelection.SelectedObject, out pasteTarget, out dummy) &&
                editActions.TryGetValue(pasteTarget.GetType(), out editActionHandlers))
            {
                IEditAction action = editActionHandlers.FirstOrDefault(a => a.CanPaste(clipboard, pasteTarget));
                if (action != null)
                {
                    UndoRedoHelper.PerformActionWithUndo(undoName, delegate
                    {
                        action.Paste(clipboard, pasteTarget);
                    });
                }
            }
        }

        /// <summary>
        /// Example: a leaf node's handlers reject the clipboard but its parent node's handler
        /// accepts it, so the parent becomes the target. The reason is set only once, from the
        /// first handler at the first level that has handlers, and deeper levels do not overwrite
        /// it.
        /// </summary>
        private static bool TryGetPasteTarget(object obj, out object pasteTarget, out string reason)
        {
            reason = null;

            while (obj != null)
            {

                List<IEditAction> editActionHandlers;
                if (editActions.TryGetValue(obj.GetType(), out editActionHandlers))
                {
                    if (editActionHandlers.Any(a => a.CanPaste(clipboard, obj)))
                    {
                        pasteTarget = obj;
                        return true;
                    }

                    if (reason == null && editActionHandlers.Any())
                        reason = editActionHandlers.First().CanNotPasteReason;
                }

                // An object that is not a tree node ends the walk after itself has been checked.
                WpfTreeNode treeNode = obj as WpfTreeNode;
                if (treeNode != null)
                    obj = treeNode.Parent;
                else
                    obj = null;
            }

            pasteTarget = null;
            return false;
        }

        internal static bool CanCutSelection()
        {
            return CanCopySelection() && CanDeleteSelection();
        }

        /// <summary>
        /// Copy has to run before delete so the clipboard captures the object before it is removed.
        /// The copy is not part of the undo step, so undoing a cut leaves the clipboard filled.
        /// </summary>
        internal static void CutSelection(string undoName)
        {
            CopySelection();
            DeleteSelection(undoName);
        }
    }
}
