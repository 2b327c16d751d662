// Stand-in for RobotStudio's SDK: command bar controls (buttons, popups, combo boxes), their events and enums.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace ABB.Robotics.RobotStudio.Environment
{
    public delegate void ExecuteCommandEventHandler(object sender, ExecuteCommandEventArgs e);

    public delegate void UpdateCommandUIEventHandler(object sender, UpdateCommandUIEventArgs e);

    public class ExecuteCommandEventArgs : EventArgs
    {
    }

    public class UpdateCommandUIEventArgs : EventArgs
    {
        public bool Enabled { get; set; }
        public bool Checked { get; set; }
    }

    public enum CommandBarPopupEnableMode
    {
        Default,
        Always,
        AlwaysEnabled,
        AlwaysDisabled,
        AllControlsDisabled,
        AutoManagedControl,
        Enabled
    }

    public class CommandBarControlCollection : Collection<CommandBarControl>
    {
    }

    /// <summary>Common base of everything that can sit in a ribbon group or menu.</summary>
    public class CommandBarControl
    {
        private CommandBarControlCollection controls;

        protected CommandBarControl(string id, string caption)
        {
            Id = id;
            Caption = caption;
        }

        public string Id { get; }
        public string Caption { get; set; }
        public object Tag { get; set; }
        public CommandBarControlCollection Controls => controls ?? (controls = new CommandBarControlCollection());
    }

    public class CommandBarButton : CommandBarControl
    {
        private static readonly Dictionary<string, CommandBarButton> registry = new Dictionary<string, CommandBarButton>();

        public CommandBarButton(string id, string caption) : base(id, caption)
        {
            lock (registry)
                registry[id] = this;
        }

        /// <summary>The button last created with this id, or null.</summary>
        public static CommandBarButton FromID(string id)
        {
            lock (registry)
                return registry.TryGetValue(id, out var button) ? button : null;
        }

        public bool DefaultEnabled { get; set; }
        public bool DefaultChecked { get; set; }
        public bool DisplayAsCheckBox { get; set; }
        public bool ResolveSubscriber { get; set; }
        public string HelpText { get; set; }
        public Image Image { get; set; }
        public Image LargeImage { get; set; }

        /// <summary>Asks the UpdateCommandUI subscribers, starting from DefaultEnabled, as the ribbon does before it draws the button.</summary>
        public bool Enabled
        {
            get
            {
                var args = new UpdateCommandUIEventArgs { Enabled = DefaultEnabled, Checked = DefaultChecked };
                UpdateCommandUI?.Invoke(this, args);
                return args.Enabled;
            }
        }

        public event ExecuteCommandEventHandler ExecuteCommand;
        public event UpdateCommandUIEventHandler UpdateCommandUI;

        /// <summary>Runs the command as a click does: raises ExecuteCommand with this button as sender.</summary>
        public void Execute()
        {
            ExecuteCommand?.Invoke(this, new ExecuteCommandEventArgs());
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        public CommandBarPopup(string id, string caption) : base(id, caption)
        {
        }

        public CommandBarButton ClickButton { get; set; }
        public CommandBarPopupEnableMode Enabled { get; set; }
        public string HelpText { get; set; }
        public Image Image { get; set; }
        public Image LargeImage { get; set; }

        public event EventHandler UpdateContent;

        /// <summary>Opens the popup as a click does: raises UpdateContent, so that the add-in fills in its buttons.</summary>
        public void Open() => UpdateContent?.Invoke(this, EventArgs.Empty);
    }

    public class CommandBarContextPopup : CommandBarControl
    {
        public CommandBarContextPopup(string id) : base(id, null)
        {
        }
    }

    public class CommandBarHeader : CommandBarControl
    {
        public CommandBarHeader(string caption) : base(null, caption)
        {
        }
    }

    public class CommandBarSeparator : CommandBarControl
    {
        public CommandBarSeparator() : base(null, null)
        {
        }
    }

    public class CommandBarComboBoxItem
    {
        private readonly CommandBarButton button;

        public CommandBarComboBoxItem(CommandBarButton button)
        {
            this.button = button;
        }

        public object Tag => button.Tag;

        /// <summary>The id of the item's button.</summary>
        public string Id => button.Id;
    }

    public class CommandBarComboBoxItemCollection : Collection<CommandBarComboBoxItem>
    {
    }

    public class CommandBarComboBox : CommandBarControl
    {
        private CommandBarComboBoxItem selectedItem;

        public CommandBarComboBox(string id) : base(id, null)
        {
        }

        public int Width { get; set; }
        public CommandBarComboBoxItemCollection Items { get; } = new CommandBarComboBoxItemCollection();

        /// <summary>Setting a different item raises SelectionChanged.</summary>
        public CommandBarComboBoxItem SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (selectedItem == value)
                    return;
                selectedItem = value;
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler DropDown;
        public event EventHandler SelectionChanged;

        /// <summary>Opens the list as a click does: raises DropDown, so that the add-in fills in the items.</summary>
        public void OpenDropDown() => DropDown?.Invoke(this, EventArgs.Empty);
    }
}
