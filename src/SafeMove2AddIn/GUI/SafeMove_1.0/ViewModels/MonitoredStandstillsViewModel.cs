/*
 * Holds the monitored standstill functions of one mechanical unit group as a tree node, and
 * converts between them and a Lowspeed_Monitor data model. The constructor sizes the set from the
 * group's standstill numbering and registers it with the configuration category. LoadConfig
 * replaces the set's contents from a data model, and GetDataModel builds one from the set.
 */
using SafeMoveCommon;
using SafeMoveCommon.Collections;
using SafeMoveConfigurations.Versions._1;
using System.Linq;
using System;
using SafeMove2AddIn.GUI.Translation;
using ABB.Robotics.RobotStudio.Environment;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Interfaces;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    internal class MonitoredStandstillsViewModel : SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.TreeNodeCollectionViewModel<MonitoredStandstillViewModel>
    {
        #region Construction

        /// <summary>
        /// Runs once for the type, so the paste button is added to the shared context menu a single
        /// time, not once per instance.
        /// </summary>
        static MonitoredStandstillsViewModel()
        {
            ContextMenuCreator.CreatePasteButton(UIEnvironment.GetContextMenu(typeof(MonitoredStandstillsViewModel).Name));
        }

        public MonitoredStandstillsViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup)
            : base(mechanicalUnitGroup)
        {
            this.Header = Headers.MonitoringHeader;
            this.Text = TranslatableStrings.Instance.CAPTION_Ribbon_MonitorStandStills;
            this.Image = SafeMove2AddIn.Images.ImageHelper.LoadWPFImage("Standstill.png");
            this.Tag = this;
            // The group's standstill numbering supplies the count and the id offset, which limit
            // how many standstills the set can hold and which ids they get.
            this.MonitoredStandstills = new UndoableSafeFunctionSet<MonitoredStandstillViewModel>(
                this, mechanicalUnitGroup.NumberingSystem.StandstillNumbering.Count, mechanicalUnitGroup.NumberingSystem.StandstillNumbering.Offset, true);
            // Must follow creation of the set, because the category is initialized with that set.
            InitializeConfigurationCategory(mechanicalUnitGroup, this.MonitoredStandstills);
        }

        #endregion

        #region Observable properties

        public UndoableSafeFunctionSet<MonitoredStandstillViewModel> MonitoredStandstills { get; private set; }

        #endregion

        #region Public methods

        internal void LoadConfig(Lowspeed_Monitor lowspeedMonitor)
        {
            // Clearing first makes a reload replace the contents instead of adding to them; a null
            // monitor or a null MLowspeedSet leaves the set empty.
            this.MonitoredStandstills.Clear();
            if (lowspeedMonitor != null)
            {
                if (lowspeedMonitor.MLowspeedSet != null)
                {
                    foreach (var lowspeed in lowspeedMonitor.MLowspeedSet)
                    {
                        this.MonitoredStandstills.Add(new MonitoredStandstillViewModel((MechanicalUnitGroupViewModel)this.MechanicalUnitGroup, lowspeed));
                    }
                }
            }
        }

        internal Lowspeed_Monitor GetDataModel()
        {
            // An empty set gives null rather than a monitor with an empty array, and loading that
            // null back also gives an empty set.
            if (!this.MonitoredStandstills.Any())
            {
                return null;
            }
            return new Lowspeed_Monitor()
            {
                MLowspeedSet = this.MonitoredStandstills.Select(s => s.GetDataModel()).ToArray()
            };
        }

        #endregion
    }

}
