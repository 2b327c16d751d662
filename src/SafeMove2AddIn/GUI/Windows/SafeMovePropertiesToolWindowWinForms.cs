using SafeMove2AddIn.GUI.ViewModels;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace SafeMove2AddIn.GUI.Windows
{
    /// <summary>
    /// The SafeMove properties: a PropertyGrid of the node selected in the data context's tree model.
    /// </summary>
    internal class SafeMovePropertiesToolWindowWinForms : UserControl
    {
        private readonly PropertyGrid propertyGrid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };

        public SafeMovePropertiesToolWindowWinForms(SafeMoveToolWindowDataContext dataContext)
        {
            var model = dataContext.SafetyConfigurationTreeModel;
            Controls.Add(propertyGrid);
            if (model is INotifyPropertyChanged notifying)
                notifying.PropertyChanged += (o, e) =>
                {
                    if (e.PropertyName == "SelectedNode")
                        propertyGrid.SelectedObject = model.SelectedNodes.FirstOrDefault();
                };
            model.NodePropertyChanged += (o, e) =>
            {
                if (o == propertyGrid.SelectedObject && e.PropertyName != "IsSelected")
                    propertyGrid.Refresh();
            };
            propertyGrid.SelectedObject = model.SelectedNodes.FirstOrDefault();
        }
    }
}
