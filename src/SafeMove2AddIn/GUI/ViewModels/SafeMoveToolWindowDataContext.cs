/*
 * Holds the tool window's tree of safety controller configurations and its edit commands. The
 * constructor subscribes to the manager's Added and Removed events, then adds the controllers
 * already registered. This way both existing and later controllers reach the tree's root children.
 * Only controllers whose runtime type is assignable to the type passed to the constructor are
 * added. The delete, copy, paste and cut commands forward to ClipboardHandler. Delete, cut and
 * paste also pass a translatable undo label; copy passes none.
 */
using ABB.Robotics.RobotStudio.UI;
using SafeMove2AddIn.GUI.SafeMoveBase;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.GUI.ViewModels;
using SafeMove2AddIn.GUI.ViewModels.Math;
using SafeMoveCommon;
using SafeMoveCommon.Events;
using SafeMoveCommon.Extensions;
using SafeMoveCommon.GUI;
using SafeMoveCommon.GUI.ViewModels;
using SafeMoveCommon.Math;
using System;
using System.Collections.Generic;
using System.Windows;

namespace SafeMove2AddIn.GUI.ViewModels
{
    abstract class SafeMoveToolWindowDataContext : ViewModelBase
    {
        /// <summary>
        /// Filter type set once by the subclass. AddController compares each controller's runtime
        /// type against it.
        /// </summary>
        private Type controllerType;

        public WpfTreeModel SafetyConfigurationTreeModel { get; protected set; }

        public Command DeleteSelectedObjectCommand { get; private set; }
        public Command CopySelectedObjectCommand { get; private set; }
        public Command PasteObjectCommand { get; private set; }
        public Command CutSelectedObjectCommand { get; private set; }

        public SafeMoveToolWindowDataContext(Type controllerType, WpfTreeModel safetyConfigurationTreeModel)
        {
            this.controllerType = controllerType;
            SafetyConfigurationTreeModel = safetyConfigurationTreeModel;

            // The handlers are attached before the existing controllers are enumerated. A
            // controller registered in between is then still reported through Added.
            SafetyControllerManager.Instance.Added += safetyControllerManager_Added;
            SafetyControllerManager.Instance.Removed += safetyControllerManager_Removed;
            foreach (var c in SafetyControllerManager.Instance.Controllers)
                AddController(c);

            // Each command pairs an action with a can-execute check. Both ignore the command
            // parameter and act on ClipboardHandler's current selection.
            DeleteSelectedObjectCommand = new Command(DeleteSelectedObject, CanDeleteSelectedObject);
            CopySelectedObjectCommand = new Command(CopySelectedObject, CanCopySelectedObject);
            PasteObjectCommand = new Command(PasteObject, CanPasteObject);
            CutSelectedObjectCommand = new Command(CutSelectedObject, CanCutSelectedObject);
        }

        private bool CanCutSelectedObject(object obj)
        {
            return ClipboardHandler.CanCutSelection();
        }

        private void CutSelectedObject(object obj)
        {
            ClipboardHandler.CutSelection(TranslatableStrings.Instance.UNDO_Cut);
        }

        private bool CanPasteObject(object obj)
        {
            return ClipboardHandler.CanPaste();
        }

        private void PasteObject(object obj)
        {
            ClipboardHandler.Paste(TranslatableStrings.Instance.UNDO_Paste);
        }

        private void CopySelectedObject(object obj)
        {
            ClipboardHandler.CopySelection();
        }

        private bool CanCopySelectedObject(object obj)
        {
            return ClipboardHandler.CanCopySelection();
        }

        private void DeleteSelectedObject(object obj)
        {
            ClipboardHandler.DeleteSelection(TranslatableStrings.Instance.UNDO_DeleteObject);
        }

        private bool CanDeleteSelectedObject(object obj)
        {
            return ClipboardHandler.CanDeleteSelection();
        }

        /// <summary>
        /// The removal is handed to RunActionInMainThread on Application.Current.Dispatcher rather
        /// than done in the handler itself. Tree changes from the manager's events all take this
        /// route.
        /// </summary>
        void safetyControllerManager_Removed(object sender, ValueEventArgs<SafetyControllerConfigurationViewModel> e)
        {
            Application.Current.Dispatcher.RunActionInMainThread(() =>
            {
                RemoveController(e.Value);
            });
        }

        void safetyControllerManager_Added(object sender, ValueEventArgs<SafetyControllerConfigurationViewModel> e)
        {
            Application.Current.Dispatcher.RunActionInMainThread(() =>
            {
                AddController(e.Value);
            });
        }

        /// <summary>
        /// Null controllers are skipped. So are controllers of other kinds: a controller whose
        /// class neither is nor derives from controllerType never enters this tree. An exact match
        /// or a subclass is appended to the root's children.
        /// </summary>
        void AddController(SafetyControllerConfigurationViewModel safetyController)
        {
            if (safetyController == null || !controllerType.IsAssignableFrom(safetyController.GetType()))
                return;

            SafetyConfigurationTreeModel.Root.Children.Add(safetyController);
        }

        /// <summary>
        /// Unlike AddController, removal does not check the controller's type. Any non-null
        /// controller is passed to the root children's Remove.
        /// </summary>
        void RemoveController(SafetyControllerConfigurationViewModel safetyController)
        {
            if (safetyController != null)
                SafetyConfigurationTreeModel.Root.Children.Remove(safetyController);
        }
    }
}
