// Stand-in for RobotStudio's SDK: windows, tool windows and the window collection.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ABB.Robotics.RobotStudio.Environment
{
    public enum CloseButtonBehavior
    {
        HideOnClose
    }

    public abstract class Window
    {
        private readonly Dictionary<RibbonTab, bool> tabVisibility = new Dictionary<RibbonTab, bool>();

        protected Window(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public string Caption { get; set; }
        public Control Control { get; set; }

        /// <summary>Whether the window is shown while the tab is active.</summary>
        public void SetTabVisibility(RibbonTab tab, bool visible)
        {
            tabVisibility[tab] = visible;
        }
    }

    public class ToolWindow : Window
    {
        public ToolWindow(string id) : base(id)
        {
        }

        public bool ActiveTab { get; set; }
        public CloseButtonBehavior CloseButtonBehavior { get; set; }
        public bool DefaultTabVisibility { get; set; }
        public Size PreferredSize { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class WindowCollectionChangedEventArgs : EventArgs
    {
        public WindowCollectionChangedEventArgs(Window window)
        {
            Window = window;
        }

        public Window Window { get; }
    }

    /// <summary>The open windows; adding one raises Added.</summary>
    public class WindowCollection : Collection<Window>
    {
        public event EventHandler<WindowCollectionChangedEventArgs> Added;

        /// <summary>The window with this id, or null.</summary>
        public Window this[string id] => this.FirstOrDefault(w => w.Id == id);

        /// <summary>
        /// tabbedWith is ignored: the window is only added, while RobotStudio tabs it with that
        /// window.
        /// </summary>
        public void AddTabbed(ToolWindow window, ToolWindow tabbedWith) => Add(window);

        /// <summary>
        /// dock is ignored here, as in the overload below: the window is only added, unlike
        /// RobotStudio, which docks it there.
        /// </summary>
        public void AddDocked(ToolWindow window, DockStyle dock) => Add(window);

        public void AddDocked(ToolWindow window, DockStyle dock, ToolWindow relativeTo) => Add(window);

        public IEnumerable<T> FindWindows<T>(string id) where T : Window => this.OfType<T>().Where(w => w.Id == id);

        protected override void InsertItem(int index, Window item)
        {
            base.InsertItem(index, item);
            Added?.Invoke(this, new WindowCollectionChangedEventArgs(item));
        }
    }
}
