// Stand-in for RobotStudio's SDK: the tree model behind RobotStudio's tree views (nodes, headers, model).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace ABB.Robotics.RobotStudio.UI
{
    public enum DisplayOrder
    {
        Insertion,
        Text
    }

    /// <summary>A header under which nodes are grouped (image typed object so that no WPF type is needed to create one).</summary>
    public class WpfTreeHeader
    {
        public WpfTreeHeader(string text, int order, object image)
        {
            Text = text;
        }

        public string Text { get; }
    }

    /// <summary>The children of a node; adding a node makes this node its parent.</summary>
    public class WpfTreeNodeCollection : ObservableCollection<WpfTreeNode>
    {
        private readonly WpfTreeNode owner;

        internal WpfTreeNodeCollection(WpfTreeNode owner)
        {
            this.owner = owner;
        }

        public DisplayOrder DisplayOrder { get; set; }

        public bool Remove(object item)
        {
            return item is WpfTreeNode node && base.Remove(node);
        }

        protected override void InsertItem(int index, WpfTreeNode item)
        {
            base.InsertItem(index, item);
            item.ParentNode = owner;
        }

        protected override void SetItem(int index, WpfTreeNode item)
        {
            this[index].ParentNode = null;
            base.SetItem(index, item);
            item.ParentNode = owner;
        }

        protected override void RemoveItem(int index)
        {
            this[index].ParentNode = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
                item.ParentNode = null;
            base.ClearItems();
        }
    }

    /// <summary>A node of a tree model; property changes also reach the model's NodePropertyChanged.</summary>
    public class WpfTreeNode : INotifyPropertyChanged
    {
        // WPF types are kept as object in fields so that the class loads where WPF is not installed.
        private string text;
        private object image;
        private WpfTreeHeader header;
        private object tag;
        internal WpfTreeNode ParentNode;
        internal WpfTreeModel Model;

        public WpfTreeNode()
        {
            Children = new WpfTreeNodeCollection(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public WpfTreeNodeCollection Children { get; }
        public object Parent => ParentNode;
        public bool StartExpanded { get; set; }

        public string Text
        {
            get { return text; }
            set { text = value; OnPropertyChanged(nameof(Text)); }
        }

        public ImageSource Image
        {
            get { return (ImageSource)image; }
            set { image = value; OnPropertyChanged(nameof(Image)); }
        }

        public WpfTreeHeader Header
        {
            get { return header; }
            set { header = value; OnPropertyChanged(nameof(Header)); }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; OnPropertyChanged(nameof(Tag)); }
        }

        /// <summary>Selection as the tree model decides it (its IsNodeSelected / SetNodeSelected).</summary>
        public bool IsSelected
        {
            get { return TreeModel?.IsSelected(this) ?? false; }
            set
            {
                var model = TreeModel;
                if (model == null || model.IsSelected(this) == value)
                    return;
                model.SetSelected(this, value);
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        private WpfTreeModel TreeModel
        {
            get
            {
                var node = this;
                while (node.ParentNode != null)
                    node = node.ParentNode;
                return node.Model;
            }
        }

        /// <summary>All nodes below this one whose Tag is the object.</summary>
        public IEnumerable<WpfTreeNode> Descendants(object tag) => Descendants(n => n.Tag == tag);

        /// <summary>All nodes below this one (depth first) that match the predicate.</summary>
        public IEnumerable<WpfTreeNode> Descendants(Func<WpfTreeNode, bool> predicate)
        {
            foreach (var child in Children.ToArray())
            {
                if (predicate(child))
                    yield return child;
                foreach (var n in child.Descendants(predicate))
                    yield return n;
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            var args = new PropertyChangedEventArgs(propertyName);
            PropertyChanged?.Invoke(this, args);
            TreeModel?.RaiseNodePropertyChanged(this, args);
        }

        internal void RaiseIsSelectedChanged() => OnPropertyChanged(nameof(IsSelected));
    }

    /// <summary>A tree of WpfTreeNodes under an invisible Root, with selection handled through overridable members.</summary>
    public class WpfTreeModel
    {
        private readonly HashSet<object> selected = new HashSet<object>();

        public WpfTreeModel()
        {
            Root = new WpfTreeNode { Model = this };
            SyncContext = SynchronizationContext.Current ?? new InlineSynchronizationContext();
        }

        public WpfTreeNode Root { get; }
        public bool ExpandRootNodes { get; set; }
        public IEnumerable<WpfTreeNode> SelectedNodes => Root.Descendants(n => IsNodeSelected(n));

        /// <summary>Raised when any node in the tree raises PropertyChanged; the sender is the node.</summary>
        public event PropertyChangedEventHandler NodePropertyChanged;

        /// <summary>The context of the thread that created the model (runs posts inline if there is none).</summary>
        protected SynchronizationContext SyncContext { get; }

        public virtual IEnumerable<object> GetSelectedObjects() => SelectedNodes;

        protected virtual void ContextMenu(int x, int y)
        {
        }

        protected virtual FontWeight GetNodeFontWeight(object obj) => FontWeights.Normal;

        protected virtual bool IsNodeSelected(object obj) => selected.Contains(obj);

        protected virtual void ClearSelection() => selected.Clear();

        protected virtual void SetNodeSelected(object obj, bool selected)
        {
            if (selected)
                this.selected.Add(obj);
            else
                this.selected.Remove(obj);
        }

        /// <summary>Asks the view to redraw the node: raises NodePropertyChanged for it.</summary>
        protected void InvalidateNode(object node) => NodePropertyChanged?.Invoke(node, new PropertyChangedEventArgs(string.Empty));

        /// <summary>Tells the view that the selection state of the node changed: the node raises PropertyChanged("IsSelected").</summary>
        protected void OnSelectionStateChanged(object node, bool ensureVisible)
        {
            (node as WpfTreeNode)?.RaiseIsSelectedChanged();
        }

        internal bool IsSelected(WpfTreeNode node) => IsNodeSelected(node);

        internal void SetSelected(WpfTreeNode node, bool value) => SetNodeSelected(node, value);

        internal void RaiseNodePropertyChanged(WpfTreeNode node, PropertyChangedEventArgs e) => NodePropertyChanged?.Invoke(node, e);

        private sealed class InlineSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => d(state);
        }
    }

    /// <summary>The WPF tree view control; only its model is kept (WPF is not run by this stand-in).</summary>
    public class WpfTreeView : System.Windows.Controls.Control
    {
        public WpfTreeModel TreeModel { get; set; }
    }
}
