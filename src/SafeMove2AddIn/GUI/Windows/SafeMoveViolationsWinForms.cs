/*
 * Shows the data context's violations in a detail list, newest first, and keeps the list selection
 * and the data context's ActiveViolation in step in both directions. A user selection writes
 * ActiveViolation; adding or removing a violation rebuilds the whole list; a change to
 * ActiveViolation reselects the matching row. The updating flag mutes the selection handler while
 * code itself changes the selection, so rebuilding or reselecting never writes back.
 */
using SafeMove2AddIn.ELog;
using SafeMove2AddIn.GUI.ViewModels;
using System.Linq;
using System.Windows.Forms;

namespace SafeMove2AddIn.GUI.Windows
{
    /// <summary>
    /// The SafeMove violations: a list of the data context's violations; the selected one is the active violation.
    /// </summary>
    internal class SafeMoveViolationsWinForms : UserControl
    {
        private readonly SafeMoveViolationsDataContexBase dataContext;
        private readonly ListView listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        /// <summary>
        /// Set while Fill or SelectActive changes items or selection, so SelectedIndexChanged does
        /// not feed those changes back into ActiveViolation.
        /// </summary>
        private bool updating;

        public SafeMoveViolationsWinForms(SafeMoveViolationsDataContexBase dataContext)
        {
            this.dataContext = dataContext;
            listView.Columns.Add("Time", 130);
            listView.Columns.Add("System", 100);
            listView.Columns.Add("Mechanical Unit", 100);
            listView.Columns.Add("Description", 400);
            Controls.Add(listView);

            listView.SelectedIndexChanged += (o, e) =>
            {
                // The event also fires when the selection becomes empty; ActiveViolation is then
                // left unchanged.
                if (!updating && listView.SelectedItems.Count > 0)
                    dataContext.ActiveViolation = (ViolationBase)listView.SelectedItems[0].Tag;
            };
            dataContext.Violations.Added += (o, e) => Fill();
            dataContext.Violations.Removed += (o, e) => Fill();
            dataContext.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == "ActiveViolation")
                    SelectActive();
            };
            Fill();
        }

        private void Fill()
        {
            updating = true;
            listView.BeginUpdate();
            listView.Items.Clear();
            // Sorting by descending Timestamp puts the newest violation at the top.
            foreach (var v in dataContext.Violations.OrderByDescending(v => v.Timestamp))
                listView.Items.Add(new ListViewItem(new[] { v.Timestamp.ToString("g"), v.SystemName, v.MechanicalUnitName, v.Description }) { Tag = v });
            listView.EndUpdate();
            updating = false;
            // Clearing the items dropped the selection, so the active violation is selected again
            // after every rebuild.
            SelectActive();
        }

        private void SelectActive()
        {
            updating = true;
            foreach (ListViewItem item in listView.Items)
                item.Selected = item.Tag == dataContext.ActiveViolation;
            listView.SelectedItems.Cast<ListViewItem>().FirstOrDefault()?.EnsureVisible();
            updating = false;
        }
    }
}
