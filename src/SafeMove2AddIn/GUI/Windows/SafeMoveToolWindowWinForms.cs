/*
 * Shows the configuration tree model in a WinForms TreeView with a toolbar, copying the model
 * rather than binding to it. Fill rebuilds the view from the model's root each time a node
 * property or a watched child collection changes. It reuses any TreeNode whose Tag is the same
 * model node or header object, so children and expansion survive a refresh. Selection and right
 * clicks go back to the model through IsSelected. Toolbar buttons and keys run the data context's
 * commands through one Execute helper, which checks CanExecute first.
 */
using ABB.Robotics.RobotStudio.UI;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.GUI.ViewModels;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Input;

namespace SafeMove2AddIn.GUI.Windows
{
    /// <summary>
    /// The SafeMove tree: a TreeView of the data context's tree model with delete, copy, cut and paste.
    /// </summary>
    internal class SafeMoveToolWindowWinForms : UserControl
    {
        private readonly WpfTreeModel model;
        private readonly TreeView treeView = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        /// <summary>
        /// Collections that already have a CollectionChanged handler; Fill runs on each change, so
        /// this keeps one handler per collection.
        /// </summary>
        private readonly HashSet<INotifyCollectionChanged> watched = new HashSet<INotifyCollectionChanged>();
        /// <summary>
        /// Created on first need and then shared, so Fill can spot bold items by identity.
        /// </summary>
        private System.Drawing.Font boldFont;

        public SafeMoveToolWindowWinForms(SafeMoveToolWindowDataContext dataContext)
        {
            model = dataContext.SafetyConfigurationTreeModel;
            var toolStrip = new ToolStrip { Dock = DockStyle.Top };
            AddButton(toolStrip, TranslatableStrings.Instance.UNDO_DeleteObject, dataContext.DeleteSelectedObjectCommand);
            AddButton(toolStrip, TranslatableStrings.Instance.CONTEXT_Copy, dataContext.CopySelectedObjectCommand);
            AddButton(toolStrip, TranslatableStrings.Instance.CONTEXT_Cut, dataContext.CutSelectedObjectCommand);
            AddButton(toolStrip, TranslatableStrings.Instance.CONTEXT_Paste, dataContext.PasteObjectCommand);
            Controls.Add(treeView);
            Controls.Add(toolStrip);

            treeView.AfterSelect += (o, e) =>
            {
                // Only user selections go back to the model. A selection that Fill sets in code
                // arrives with the Unknown action.
                if (e.Action != TreeViewAction.Unknown && e.Node.Tag is WpfTreeNode node)
                    node.IsSelected = true;
            };
            treeView.NodeMouseClick += (o, e) =>
            {
                if (e.Button != MouseButtons.Right || !(e.Node.Tag is WpfTreeNode node))
                    return;
                // The model node is selected before the menu opens, so the menu acts on the
                // clicked node.
                node.IsSelected = true;
                var p = treeView.PointToScreen(e.Location);
                // The tree view of RobotStudio calls the model's protected ContextMenu(x, y) on right click.
                typeof(WpfTreeModel).GetMethod("ContextMenu", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(model, new object[] { p.X, p.Y });
            };
            treeView.KeyDown += (o, e) =>
            {
                // Delete needs no modifier; C, X and V count only with Control held, and any other
                // key gives null, which Execute ignores.
                var command = e.KeyCode == Keys.Delete ? dataContext.DeleteSelectedObjectCommand
                    : !e.Control ? null
                    : e.KeyCode == Keys.C ? dataContext.CopySelectedObjectCommand
                    : e.KeyCode == Keys.X ? dataContext.CutSelectedObjectCommand
                    : e.KeyCode == Keys.V ? dataContext.PasteObjectCommand : null;
                Execute(command);
            };
            model.NodePropertyChanged += (o, e) => Fill();
            Fill();
        }

        private static void AddButton(ToolStrip toolStrip, string text, ICommand command)
        {
            var button = new ToolStripButton(text);
            button.Click += (o, e) => Execute(command);
            toolStrip.Items.Add(button);
        }

        private static void Execute(ICommand command)
        {
            // Both calls pass null as the parameter, and a disabled command is skipped without
            // notice.
            if (command != null && command.CanExecute(null))
                command.Execute(null);
        }

        /// <summary>Brings the TreeNodes in line with the model's nodes and selection.</summary>
        private void Fill()
        {
            treeView.BeginUpdate();
            // The top level is the root's children, grouped by header; ExpandRootNodes decides
            // whether newly added ones open.
            Fill(treeView.Nodes, model.Root.Children, model.Root.Children, true, model.ExpandRootNodes);
            // Only the first selected model node is shown. With none selected, Find returns null,
            // which clears the TreeView selection.
            treeView.SelectedNode = Find(treeView.Nodes, model.SelectedNodes.FirstOrDefault());
            treeView.EndUpdate();
        }

        private void Fill(TreeNodeCollection items, WpfTreeNodeCollection collection, IEnumerable<WpfTreeNode> nodes, bool grouped, bool expandAll)
        {
            // HashSet.Add returns false for a collection that is already watched, so no second
            // handler is attached.
            if (collection is INotifyCollectionChanged notifying && watched.Add(notifying))
                notifying.CollectionChanged += (o, e) => Fill();
            // Sorting happens before grouping, so headers follow the text order of their first
            // node, and nodes keep that order under each header.
            if (collection.DisplayOrder == DisplayOrder.Text)
                nodes = nodes.OrderBy(n => n.Text);
            // Nodes with a header are shown below a node for that header.
            var keys = nodes.Select(n => grouped && n.Header != null ? n.Header : (object)n).Distinct().ToList();
            // Makes position i of items hold key i. Example: with keys [A, H, B] and items [A, B],
            // A is kept, H is created at 1 giving [A, H, B], and B then already sits at 2.
            for (int i = 0; i < keys.Count; i++)
            {
                var key = keys[i];
                // Tags are compared by reference, so only the same node or header instance
                // matches.
                var item = i < items.Count && items[i].Tag == key ? items[i] : null;
                bool added = item == null;
                if (added)
                {
                    // An item found at another position is moved rather than rebuilt, so it keeps
                    // its children and its expansion.
                    item = items.Cast<TreeNode>().FirstOrDefault(t => t.Tag == key);
                    if (item != null)
                        items.Remove(item);
                    else
                        item = new TreeNode { Tag = key };
                    items.Insert(i, item);
                }
                var node = key as WpfTreeNode;
                var text = node != null ? node.Text : ((WpfTreeHeader)key).Text;
                if (item.Text != text)
                    item.Text = text;
                // A TreeNode without a font of its own returns the TreeView's font, so only the shared bold font counts as bold.
                bool drawnBold = boldFont != null && item.NodeFont == boldFont;
                // Only model nodes get a font; header items keep the TreeView's font, and setting
                // null returns a node to that font.
                if (node != null && IsBold(node) != drawnBold)
                    item.NodeFont = drawnBold ? null : boldFont ?? (boldFont = new System.Drawing.Font(treeView.Font, System.Drawing.FontStyle.Bold));
                // A model node's children are grouped by header again. A header's item gets the
                // nodes with that header, ungrouped so they do not nest another level, and it
                // passes expandAll on.
                if (node != null)
                    Fill(item.Nodes, node.Children, node.Children, true, false);
                else
                    Fill(item.Nodes, collection, nodes.Where(n => n.Header == key), false, expandAll);
                // Only newly added items are expanded, so a node the user collapsed stays
                // collapsed on refresh; header items always open when added.
                if (added && (expandAll || node == null || node.StartExpanded))
                    item.Expand();
            }
            // Items beyond the key count are cut off, because every item still in use was matched
            // or moved into the first positions.
            while (items.Count > keys.Count)
                items.RemoveAt(keys.Count);
        }

        /// <summary>The tree view of RobotStudio draws a node bold when the model's protected GetNodeFontWeight(node) says so.</summary>
        private bool IsBold(WpfTreeNode node)
        {
            // Equals compares the boxed FontWeight that Invoke returns with Bold; any other weight
            // counts as not bold.
            return Equals(typeof(WpfTreeModel).GetMethod("GetNodeFontWeight", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(model, new object[] { node }), System.Windows.FontWeights.Bold);
        }

        private static TreeNode Find(TreeNodeCollection items, WpfTreeNode node)
        {
            foreach (TreeNode item in items)
            {
                // Searches depth-first by reference and returns the first item tagged with this
                // exact node, or null.
                var found = item.Tag == node ? item : Find(item.Nodes, node);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
