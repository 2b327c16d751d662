/*
 * Version 1.1 tool-change settings: selects one pair of activation signals (1-2, 3-4, 5-6 or 7-8),
 * or no tool change, and limits how many tools may be added. Each choice is an
 * ActivationSignalGroupViewModel that watches its two group signals and marks itself occupied when
 * either already carries functions. The ToolChangeSignal setter refuses occupied pairs. LoadConfig
 * maps the stored Input_ID to a pair, and GetDataModel writes the lower signal id back, or null
 * for no tool change.
 */
namespace SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels
{
    using System;
using System.Xml.Serialization;
using System.Linq;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.Activation;
using SafeMove2AddIn.GUI.Translation;
    using SafeMoveConfigurations.Versions._1;

    using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
    using SafeMoveCommon.Collections;
    using SafeMoveCommon.GUI.ViewModels;
    using SafeMoveCommon.UndoRedo;
    using System.Collections.Generic;
    using System.Windows;

    internal class ToolChangeViewModel : SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.ToolChangeViewModel
    {
        public class ActivationSignalGroupViewModel : ViewModelBase
        {
            /// <summary>
            /// Marker id for the no-tool-change entry, checked by IsNoToolChange and GetDataModel.
            /// </summary>
            public static int NoToolChangeSignalId = -2;

            public string Text { get; private set; }
            public int SignalId { get; private set; }
            /// <summary>
            /// A pair always uses SignalId and the next id; for example, 3 and 4.
            /// </summary>
            public int SignalId2 { get { return SignalId + 1; } }
            public bool IsOccupied { get; private set; }
            public bool IsNoToolChange { get { return SignalId == NoToolChangeSignalId; } }



            private SignalBaseViewModel<SafetyFunctionInfo> signalLow;
            private SignalBaseViewModel<SafetyFunctionInfo> signalHigh;

            /// <summary>
            /// Both signals must exist in the group's activation signals, otherwise First throws
            /// InvalidOperationException. The PropertyChanged handler on each signal refreshes Text
            /// and IsOccupied.
            /// </summary>
            public ActivationSignalGroupViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, int signalId)
            {
                SignalId = signalId;

                signalLow = mechanicalUnitGroup.ActivationSignals.Signals.First(s => s.SignalId == SignalId);
                signalLow.PropertyChanged += (o, a) => { UpdateText(); };

                signalHigh = mechanicalUnitGroup.ActivationSignals.Signals.First(s => s.SignalId == SignalId + 1);
                signalHigh.PropertyChanged += (o, a) => { UpdateText(); };
                UpdateText();
            }

            /// <summary>
            /// This entry has no signals, so UpdateText is never called and IsOccupied stays false.
            /// </summary>
            public ActivationSignalGroupViewModel()
            {
                SignalId = NoToolChangeSignalId;
                Text = TranslatableStrings.Instance.TEXT_NoToolChange;
            }

            private void UpdateText()
            {
                // For example, SignalId 3 gives "3 - 4". The translated occupied marker is
                // appended in parentheses when either signal has functions.
                Text = SignalId + " - " + (SignalId + 1);
                IsOccupied = signalLow.HasFunctions || signalHigh.HasFunctions;
                if (IsOccupied)
                {
                    Text += " (" + TranslatableStrings.Instance.TEXT_Occupied + ")";
                }
                RaisePropertyChanged("Text");
                RaisePropertyChanged("IsOccupied");
            }
        }


        /// <summary>
        /// Lower ids of the allowed pairs; its count of 4 is the tool limit when a pair is
        /// selected.
        /// </summary>
        private static readonly HashSet<int> validSignalIds = new HashSet<int>
        {
            1, 3, 5, 7
        };



        private readonly SafetyFunctionInfo functionInfo;
        public SafetyFunctionInfo SafetyFunctionInfo { get { return functionInfo; } }

        private ActivationSignalGroupViewModel toolChangeSignal;
        public ActivationSignalGroupViewModel ToolChangeSignal
        {
            get { return toolChangeSignal; }
            set
            {
                // Reassigning the same entry does nothing, so there is no notification and no
                // occupied check.
                if (toolChangeSignal == value)
                {
                    return;
                }
                // Throws InvalidOperationException for a pair whose signals already have
                // functions. The value must not be null.
                if (value.IsOccupied)
                {
                    throw new InvalidOperationException("Cannot assign tool change to signals " + value.SignalId + " and " + (value.SignalId + 1) + " they are already occupied");
                }
                toolChangeSignal = value;
                OnPropertyChanged("ToolChangeSignal");
            }
        }

        public IEnumerable<ActivationSignalGroupViewModel> AvailableSignals { get; private set; }


        public ToolChangeViewModel(IUndoableObject undoRedoParent,
                                   MechanicalUnitGroupViewModel mechanicalUnitGroup,
                                   SafeFunctionSet<SafeMoveBase.ViewModels.ToolViewModel> set)
            : base(undoRedoParent, mechanicalUnitGroup, set)
        {
            // The no-tool-change entry comes first, followed by the four pairs in signal order.
            AvailableSignals = new List<ActivationSignalGroupViewModel>
            {
              new ActivationSignalGroupViewModel(),
              new ActivationSignalGroupViewModel(mechanicalUnitGroup, 1),
              new ActivationSignalGroupViewModel(mechanicalUnitGroup, 3),
              new ActivationSignalGroupViewModel(mechanicalUnitGroup, 5),
              new ActivationSignalGroupViewModel(mechanicalUnitGroup, 7),
                         };

            functionInfo = new SafetyFunctionInfo(SafetyFunctionType.ToolChange, 0, TranslatableStrings.Instance.Text_ToolChange);
            // Assigned to the field rather than the property, so construction raises no change
            // notification and skips the occupied check.
            toolChangeSignal = GetToolChangeSignal(ActivationSignalGroupViewModel.NoToolChangeSignalId);
        }

        public override bool CanAddTool()
        {
            // Without a tool-change pair only one tool is allowed; with a pair, up to 4. For
            // example, with pair 1-2 and three tools, 3 < 4, so one more tool may be added.
            int maxTools = 1;
            if (ToolChangeSignal != null && !ToolChangeSignal.IsNoToolChange)
            {
                maxTools = validSignalIds.Count;
            }
            return List.Count < maxTools;
        }

        internal override void LoadConfig(ToolChange toolChange)
        {
            // A missing ToolChange element means no tool change. A stored Input_ID other than -2,
            // 1, 3, 5 or 7 makes First throw, and an occupied pair makes the setter throw.
            if (toolChange == null)
            {
                ToolChangeSignal = GetToolChangeSignal(ActivationSignalGroupViewModel.NoToolChangeSignalId);
            }
            else
            {
                ToolChangeSignal = GetToolChangeSignal(toolChange.Input_ID);
            }
        }

        internal ToolChange GetDataModel()
        {
            // Null stands for no tool change. Otherwise the pair's lower id is saved with
            // Input_IDSpecified set, so it is serialized.
            if (toolChangeSignal.SignalId == ActivationSignalGroupViewModel.NoToolChangeSignalId)
            {
                return null;
            }
            return new ToolChange { Input_ID = toolChangeSignal.SignalId, Input_IDSpecified = true };
        }

        private ActivationSignalGroupViewModel GetToolChangeSignal(int signalId)
        {
            return AvailableSignals.First(s => s.SignalId == signalId);
        }

    }
}
