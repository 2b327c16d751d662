/*
 * Tree node that owns the numbered set of supervised standstill view models for a mechanical unit
 * group. The set's size and number offset come from the group's standstill numbering. LoadConfig
 * rebuilds the set from a Standstill_Supervision, and GetDataModel builds one back. The static
 * constructor adds a Paste button to this node type's context menu once per type.
 */
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.Collections;
using SafeMoveCommon.UndoRedo;
using SafeMoveConfigurations.Versions._1;
using System.Linq;
using ABB.Robotics.RobotStudio.Environment;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
using SafeMove2AddIn.Images;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    internal class SupervisedStandstillsViewModel : TreeNodeCollectionViewModel<SupervisedStandstillViewModel>
    {
        public UndoableSafeFunctionSet<SupervisedStandstillViewModel> SupervisedStandstills
        {
            get;
            private set;
        }

        static SupervisedStandstillsViewModel()
        {
            ContextMenuCreator.CreatePasteButton(UIEnvironment.GetContextMenu(typeof(SupervisedStandstillsViewModel).Name));
        }

        public SupervisedStandstillsViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup)
            : base(mechanicalUnitGroup)
        {
            Header = Headers.SupervisionHeader;
            Text = TranslatableStrings.Instance.CAPTION_TreeNode_SafeStandstill;
            Image = ImageHelper.LoadWPFImage("Standstill.png");
            Tag = this;

            // Create safe function set.
            SupervisedStandstills = new UndoableSafeFunctionSet<SupervisedStandstillViewModel>(
                this, mechanicalUnitGroup.NumberingSystem.StandstillNumbering.Count, mechanicalUnitGroup.NumberingSystem.StandstillNumbering.Offset, true);

            // The standstill set is passed here only after it is constructed, since
            // InitializeConfigurationCategory receives it as an argument.
            InitializeConfigurationCategory(mechanicalUnitGroup, SupervisedStandstills);
        }

        internal void LoadConfig(Standstill_Supervision standstill)
        {
            // The set is cleared first, so loading replaces any existing entries. A null
            // supervision or a null StandstillSet leaves the set empty.
            SupervisedStandstills.Clear();
            if (standstill != null && standstill.StandstillSet != null)
            {
                foreach (StandstillSet StandstillSet in standstill.StandstillSet)
                {
                    SupervisedStandstills.Add(new SupervisedStandstillViewModel((MechanicalUnitGroupViewModel)this.MechanicalUnitGroup, StandstillSet));
                }
            }
        }

        internal Standstill_Supervision GetDataModel()
        {
            // An empty set yields null, so a group without standstills writes no supervision
            // section.
            if ( !SupervisedStandstills.Any() )
            {
                return null;
            }

            var standstill = new Standstill_Supervision
            {
                Stop = StopModeType.Quick_Stop.ToString(),
                StandstillSet = SupervisedStandstills.Select(s => s.GetDataModel()).ToArray()
            };
            return standstill;
        }
    }
}
