// Stand-in for RobotStudio's SDK: the UI environment (ribbon tabs and groups, context menus, tool windows).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ABB.Robotics.RobotStudio.Environment
{
    public static class UIEnvironment
    {
        private static readonly Dictionary<string, CommandBarContextPopup> contextMenus = new Dictionary<string, CommandBarContextPopup>();

        public static RibbonTabCollection RibbonTabs { get; } = new RibbonTabCollection();
        public static RibbonContextTabGroupCollection RibbonContextualTabs { get; } = new RibbonContextTabGroupCollection();
        public static RibbonContextTabGroupCollection VisibleRibbonContextualTabs { get; } = new RibbonContextTabGroupCollection();
        public static RibbonTab ActiveRibbonTab { get; set; }
        public static WindowCollection Windows { get; } = new WindowCollection();

        /// <summary>Raised when the application is about to close; a handler may cancel.</summary>
        public static event CancelEventHandler Exiting;

        /// <summary>The context menu registered under this id (created empty on first request).</summary>
        public static CommandBarContextPopup GetContextMenu(string id)
        {
            lock (contextMenus)
            {
                if (!contextMenus.TryGetValue(id, out var menu))
                    contextMenus.Add(id, menu = new CommandBarContextPopup(id));
                return menu;
            }
        }

        /// <summary>Shows the buttons of the context menus registered for the items at the screen point; the chosen one runs.</summary>
        public static void ShowContextMenu(object[] items, int x, int y)
        {
            var strip = new ContextMenuStrip();
            foreach (object item in items)
            {
                CommandBarContextPopup menu;
                lock (contextMenus)
                    if (!contextMenus.TryGetValue(item.ToString(), out menu))
                        continue;
                foreach (var button in menu.Controls.OfType<CommandBarButton>())
                    strip.Items.Add(new ToolStripMenuItem(button.Caption, null, (o, e) => button.Execute()) { Enabled = button.Enabled });
            }
            strip.Show(x, y);
        }

        /// <summary>Host side: raises Exiting as RobotStudio does when it closes; false if a handler cancelled.</summary>
        public static bool Exit()
        {
            var e = new CancelEventArgs();
            Exiting?.Invoke(null, e);
            return !e.Cancel;
        }
    }

    public enum RibbonControlLayout
    {
        Small,
        Left,
        Center,
        Overflow
    }

    public class RibbonTabCollection : Collection<RibbonTab>
    {
    }

    public class RibbonGroupCollection : Collection<RibbonGroup>
    {
    }

    public class RibbonContextTabGroupCollection : Collection<RibbonContextTabGroup>
    {
    }

    public class RibbonTab
    {
        public RibbonTab(string id, string caption)
        {
            Id = id;
            Caption = caption;
        }

        public string Id { get; }
        public string Caption { get; }
        public RibbonGroupCollection Groups { get; } = new RibbonGroupCollection();
    }

    public class RibbonGroup
    {
        public RibbonGroup(string id, string caption)
        {
            Id = id;
            Caption = caption;
        }

        public string Id { get; }
        public string Caption { get; }
        public Image Image { get; set; }
        public Image LargeImage { get; set; }
        public CommandBarControlCollection Controls { get; } = new CommandBarControlCollection();

        /// <summary>Sets how a control is laid out in the group; layout is display only and not kept here.</summary>
        public void SetControlLayout(CommandBarControl control, params RibbonControlLayout[] layout)
        {
        }
    }

    public class RibbonContextTabGroup
    {
        public RibbonContextTabGroup(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public RibbonTabCollection RibbonTabs { get; } = new RibbonTabCollection();
    }
}
