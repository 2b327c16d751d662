/*
 * Collection node under the Monitoring header that holds a group's monitored tool zones in an
 * UndoableSafeFunctionSet. The set's size and first id come from the group's zone numbering.
 * LoadConfig rebuilds the zones from a ToolZone_Monitor record through the group's
 * SafeMoveConfigurationFactory, and GetDataModel collects each zone's record back into one
 * ToolZone_Monitor.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Xml.Serialization;

using ABB.Robotics.RobotStudio.UI;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;


using SafeMoveCommon;
using SafeMoveCommon.Collections;
using SafeMoveCommon.UndoRedo;
using SafeMove2AddIn.Images;
using SafeMove2AddIn.GUI.Translation;

using SafeMoveConfigurations.Versions._1;

using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    class MonitoredToolZonesViewModel : VisualGeometryTreeNodeCollectionViewModel<MonitoredToolZoneViewModel>
    {
        static MonitoredToolZonesViewModel()
        {
            // Only paste is offered on the collection node.
            ContextMenuCreator.CreatePasteButton(UIEnvironment.GetContextMenu(typeof(MonitoredToolZonesViewModel).Name));
        }

        public UndoableSafeFunctionSet<MonitoredToolZoneViewModel> Zones { get; private set; }
     

        public MonitoredToolZonesViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup)
            : base(mechanicalUnitGroup)
        {
            this.Header = Headers.MonitoringHeader;

            this.Text = TranslatableStrings.Instance.CAPTION_Ribbon_MonitoredToolZones;
            this.Image = ImageHelper.LoadWPFImage("ToolZone.png");
            this.Tag = this;

            // Capacity and first id come from ZoneNumbering, so the set can hold at most
            // ZoneNumbering.Count zones starting at its Offset.
            Zones = new UndoableSafeFunctionSet<MonitoredToolZoneViewModel>(this, mechanicalUnitGroup.NumberingSystem.ZoneNumbering.Count, mechanicalUnitGroup.NumberingSystem.ZoneNumbering.Offset, true);
            InitializeConfigurationCategory(mechanicalUnitGroup, Zones);
        }
        
        internal void LoadConfig(ToolZone_Monitor toolZone_Monitor)
        {
            // The existing zones are cleared before loading, so a null record or a null MZone
            // leaves the collection empty.
            Zones.Clear();

            if(toolZone_Monitor != null && toolZone_Monitor.MZone != null)
            {
                foreach (var aZone in toolZone_Monitor.MZone)
                {
                    // Zones are built by the group's factory rather than by a constructor called
                    // here, so the factory decides which zone view model is created for each
                    // MZone.
                    Zones.Add(((MechanicalUnitGroupViewModel)this.MechanicalUnitGroup).SafeMoveConfigurationFactory.CreateMonitoredToolZone(aZone));
                }
            }
        }

        internal ToolZone_Monitor GetDataModel()
        {
            // An empty collection gives null instead of a ToolZone_Monitor with an empty MZone
            // array.
            if (!Zones.Any())
            {
                return null;
            }

            return new ToolZone_Monitor()
            {
                MZone = Zones.Select(z => z.GetDataModel()).ToArray()
            };

        }
    }
}
