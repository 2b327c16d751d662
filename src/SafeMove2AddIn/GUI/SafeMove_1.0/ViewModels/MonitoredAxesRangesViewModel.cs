/*
 * Collection node under the Monitoring header that holds a group's monitored axes ranges in an
 * UndoableSafeFunctionSet. The set is sized and offset by the group's axes-range numbering, the
 * same window each child's AvailableIds draws from. LoadConfig replaces the contents from a
 * JointRange_Monitor record, and GetDataModel turns the children back into one.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Xml.Serialization;

using ABB.Robotics.RobotStudio.UI;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Core;

using SafeMoveCommon;
using SafeMoveCommon.Collections;
using SafeMoveCommon.UndoRedo;
using SafeMove2AddIn.Images;
using SafeMove2AddIn.GUI.Translation;

using SafeMoveConfigurations.Versions._1;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.SafeMove_1.Utilities;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    class MonitoredAxesRangesViewModel : VisualGeometryTreeNodeCollectionViewModel<MonitoredAxesRangeViewModel>
    {
        static MonitoredAxesRangesViewModel()
        {
            // The collection itself offers only paste; cut and copy are registered on the child
            // type.
            ContextMenuCreator.CreatePasteButton(UIEnvironment.GetContextMenu(typeof(MonitoredAxesRangesViewModel).Name));
        }

        public UndoableSafeFunctionSet<MonitoredAxesRangeViewModel> AxesRanges { get; private set; }

        public MonitoredAxesRangesViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup)
            : base(mechanicalUnitGroup)
        {
            this.Header = Headers.MonitoringHeader;

            this.Text = TranslatableStrings.Instance.CAPTION_Ribbon_MonitoredAxesRanges;
            this.Image = ImageHelper.LoadWPFImage("AxisRange.png");
            this.Tag = this;

            // Count and Offset come from the same AxesRangeNumbering that
            // MonitoredAxesRangeViewModel.AvailableIds enumerates.
            AxesRanges = new UndoableSafeFunctionSet<MonitoredAxesRangeViewModel>(this, mechanicalUnitGroup.NumberingSystem.AxesRangeNumbering.Count, mechanicalUnitGroup.NumberingSystem.AxesRangeNumbering.Offset,true);
            InitializeConfigurationCategory(mechanicalUnitGroup, AxesRanges);
        }
        
        internal void LoadConfig(JointRange_Monitor jointRange_Monitor)
        {
            // Clearing first means loading twice replaces the ranges rather than appending to
            // them. A null record or a null MValueSet leaves the set empty.
            AxesRanges.Clear();

            if(jointRange_Monitor != null && jointRange_Monitor.MValueSet != null)
            {
                foreach(var aJointRange in jointRange_Monitor.MValueSet)
                {
                    // Each child takes its id from the record's ValueSetID, through the MValueSet
                    // constructor overload.
                    AxesRanges.Add(new MonitoredAxesRangeViewModel((MechanicalUnitGroupViewModel)this.MechanicalUnitGroup, aJointRange));
                }
            }
        }

        internal JointRange_Monitor GetDataModel()
        {
            // An empty set gives null, not a record with an empty MValueSet array.
            if (!AxesRanges.Any())
            {
                return null;
            }

            return new JointRange_Monitor()
            {
                MValueSet = AxesRanges.Select(a => a.GetDataModel()).ToArray()
            };

        }
    }
}
