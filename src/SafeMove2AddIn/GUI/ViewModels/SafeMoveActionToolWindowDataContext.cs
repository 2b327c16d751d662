/*
 * Singleton view model for the SafeMove action tool window, holding the action view model
 * currently shown in it. Assigning CurrentActionViewModel moves the PropertyChanged subscription
 * from the old view model to the new one, notifies bindings, creates or reshows the docked window,
 * and then sets its caption. A static selection handler copies a newly selected object into the
 * current view model's Target when the types fit. Later property changes on the view model keep
 * the window caption in step with the view model's Caption.
 */
using System;
using System.ComponentModel;
using System.Linq;
using ABB.Robotics.RobotStudio.Environment;
using SafeMove2AddIn.GUI.Windows;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.GUI.ViewModels;
using System.Windows.Forms;

namespace SafeMove2AddIn.GUI.ViewModels
{
    /// <summary>
    /// DataContext for a SafeMove Action tool window
    /// </summary>
    internal class SafeMoveActionToolWindowDataContext : ViewModelBase
    {
        private IActionViewModel currentActionViewModel;
        private ToolWindow safeMoveActionWindow;

        public static SafeMoveActionToolWindowDataContext Instance { get; private set; }

        static SafeMoveActionToolWindowDataContext()
        {
            // The static constructor creates the one instance, so the selection subscription below
            // is made once per type.
            Instance = new SafeMoveActionToolWindowDataContext();
        }

        /// <summary>
        /// A currently displayed and edited ActionViewModel implementation
        /// </summary>
        public IActionViewModel CurrentActionViewModel
        {
            get { return this.currentActionViewModel; }
            set
            {
                // The handler must be removed before the field changes, or the old view model
                // would keep rewriting the caption.
                this.ReleaseEventListeners();
                this.currentActionViewModel = value;
                this.AddEventListeners();
                this.RaisePropertyChanged("CurrentActionViewModel");
                // The window is shown before UpdateCaption, which does nothing while no window
                // exists; its translated default caption is then replaced.
                this.ShowActionWindow();
                this.UpdateCaption();
            }
        }

        /// <summary>
        /// Private to ensure Singleton
        /// </summary>
        private SafeMoveActionToolWindowDataContext()
        {
            // This subscription is never removed; it lasts as long as the singleton.
            SafeMoveSelection.SelectionChanged += this.SafeMoveSelection_SelectionChanged;
        }

        private void SafeMoveSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Target is replaced only when a view model with a target exists, something is
            // selected, and its runtime type is assignable to TargetBaseType. Any other selection
            // leaves Target as it is.
            if (this.CurrentActionViewModel != null && this.CurrentActionViewModel.Target != null)
                if (SafeMoveSelection.SelectedObject != null)
                    if (this.CurrentActionViewModel.TargetBaseType.IsAssignableFrom(SafeMoveSelection.SelectedObject.GetType()))
                        this.CurrentActionViewModel.Target = SafeMoveSelection.SelectedObject;
        }

        /// <summary>
        /// Show the action window
        /// </summary>
        private void ShowActionWindow()
        {
            // No window exists so create it
            if (this.safeMoveActionWindow == null || !UIEnvironment.Windows.FindWindows<ToolWindow>(this.safeMoveActionWindow.Id).Any())
            {
                // A new window is built both on the first call and when no window with the stored
                // Id is found any more.
                this.safeMoveActionWindow = new ToolWindow("SaveMove_ActionWindow");
                this.safeMoveActionWindow.Caption = TranslatableStrings.Instance.CAPTION_SafeMoveAction;
                this.safeMoveActionWindow.DefaultTabVisibility = true;
                this.safeMoveActionWindow.Control = new SafeMoveActionToolWindowWinForms();

                // The window is docked at the top, placed relative to the window registered as
                // "ObjectBrowser".
                UIEnvironment.Windows.AddDocked(this.safeMoveActionWindow, DockStyle.Top, UIEnvironment.Windows["ObjectBrowser"] as ToolWindow);
            }
            else
            {
                this.safeMoveActionWindow.Visible = true;
            }
        }

        private void UpdateCaption()
        {
            if (this.safeMoveActionWindow == null)
                return;
            // With no view model or no target, the caption falls back to the translated "none"
            // text.
            if (this.CurrentActionViewModel == null || this.currentActionViewModel.Target == null)
            {
                this.safeMoveActionWindow.Caption = TranslatableStrings.Instance.CAPTION_Action_None;
                return;
            }

            this.safeMoveActionWindow.Caption = this.CurrentActionViewModel.Caption;
        }

        private void AddEventListeners()
        {
            if (this.CurrentActionViewModel == null)
                return;
            this.CurrentActionViewModel.PropertyChanged += this.CurrentActionViewModel_PropertyChanged;
        }

        private void ReleaseEventListeners()
        {
            if (this.CurrentActionViewModel == null)
                return;
            this.CurrentActionViewModel.PropertyChanged -= this.CurrentActionViewModel_PropertyChanged;
        }

        private void CurrentActionViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every property change, not only Caption, rewrites the caption.
            this.safeMoveActionWindow.Caption = this.CurrentActionViewModel.Caption;
        }
    }
}
