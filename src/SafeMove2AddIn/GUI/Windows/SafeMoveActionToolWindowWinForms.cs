using SafeMove2AddIn.GUI.ViewModels;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;

namespace SafeMove2AddIn.GUI.Windows
{
    /// <summary>
    /// The SafeMove action window: the caption and parameters of the current action of
    /// <see cref="SafeMoveActionToolWindowDataContext.Instance"/> and one button per command of the action.
    /// </summary>
    internal class SafeMoveActionToolWindowWinForms : UserControl
    {
        private readonly Label caption = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 24 };
        private readonly PropertyGrid propertyGrid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, HelpVisible = false };
        private readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
        private IActionViewModel action;

        public SafeMoveActionToolWindowWinForms()
        {
            // Docking is laid out from the last control added. The caption takes the top, the
            // buttons the bottom, and the grid fills what remains.
            Controls.Add(propertyGrid);
            Controls.Add(buttons);
            Controls.Add(caption);
            var dataContext = SafeMoveActionToolWindowDataContext.Instance;
            dataContext.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == "CurrentActionViewModel")
                    ShowAction(dataContext.CurrentActionViewModel);
            };
            ShowAction(dataContext.CurrentActionViewModel);
        }

        private void ShowAction(IActionViewModel actionViewModel)
        {
            // Unsubscribed so that a replaced action no longer updates this window.
            if (action != null)
                action.PropertyChanged -= Action_PropertyChanged;
            action = actionViewModel;
            if (action != null)
                action.PropertyChanged += Action_PropertyChanged;
            propertyGrid.SelectedObject = action;
            // Copied first, since disposing a button removes it from the collection being
            // enumerated.
            foreach (var button in buttons.Controls.Cast<Control>().ToList())
                button.Dispose();
            buttons.Controls.Clear();
            var commands = action == null ? Enumerable.Empty<PropertyDescriptor>()
                : TypeDescriptor.GetProperties(action).Cast<PropertyDescriptor>().Where(p => typeof(ICommand).IsAssignableFrom(p.PropertyType));
            foreach (var property in commands)
            {
                var command = (ICommand)property.GetValue(action);
                // Example: "DeleteCommand" gets the caption "Delete".
                var button = new Button { Text = property.Name.Replace("Command", ""), AutoSize = true, Tag = command };
                button.Click += (o, e) =>
                {
                    command.Execute(null);
                    // Buttons do not listen to CanExecuteChanged, so their enabled state is
                    // re-read after each click.
                    UpdateState();
                };
                buttons.Controls.Add(button);
            }
            UpdateState();
        }

        private void Action_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateState();
        }

        private void UpdateState()
        {
            caption.Text = action?.Caption ?? "";
            propertyGrid.Refresh();
            foreach (Button button in buttons.Controls)
                button.Enabled = ((ICommand)button.Tag).CanExecute(null);
        }
    }
}
