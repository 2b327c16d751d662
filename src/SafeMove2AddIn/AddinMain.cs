using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.Controllers;
using ABB.Robotics.Controllers.ResourcesDomain;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.UI;
using ValleTia.GUISupport;
using System.Timers;
using System.Threading.Tasks;

using SafeMove2AddIn.GUI.Extensions;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
using SafeMove2AddIn.GUI.SafeMove_1.RibbonGroups;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

namespace SafeMove2AddIn
{
    class AddinMainClass
    {
        public static readonly string LoggerCategory = "SafeMove2AddIn";
        public static readonly string ModifyTabId = "VisualSafeMove_ModifyTab";

        public RibbonTab NGACSafetyRibbonTab { get; private set; }
        public RibbonTab SafeMoveRibbonTab { get; private set; }
        public RibbonContextTabGroup SafeMoveRibbonTabGroup { get; private set; }
        public ToolWindow NGACSafetyWindow { get; private set; }
        public ToolWindow NGACSafetyPropertiesWindow { get; private set; }
        public ToolWindow ViolationsWindow { get; private set; }

        public static AddinMainClass Instance { get; private set; }

        public static void AddinMain()
        {
            Instance = new AddinMainClass();
        }

        public AddinMainClass()
        {
            Initialize();
        }

        private void Initialize()
        {
            Project.UndoContext.BeginUndoStep("Add Buttons");

            try
            {
                if (ValleTia.GUISupport.AppConfiguration.FeatureLevel != FeatureLevel.Basic)
                {
                    SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.EditBehaviorManager.Instance.RegisterEditBehaviorFactory(new GUI.SafeMoveBase._3DView.EditBehavior.Zone.ZoneEditBehaviorFactory());
                }
                SafeMoveRibbonTabGroup = new RibbonContextTabGroup("SafeMove");


                GUI.SafeMove_1._0.ViewModels.EditActions.Initialize();
                GUI.SafeMove_1._1.ViewModels.EditActions.Initialize();

                if (ValleTia.GUISupport.AppConfiguration.FeatureLevel != FeatureLevel.Basic)
                {
                    // These instances must be created here to make the visualization work
                    var dummy1 = SafeMove2AddIn.GUI.SafeMove_1._3DView.SafeMove1VisualizationManager.Instance;
                    var dummy2 = SafeMove2AddIn.GUI.SafeMove_1._3DView.SafeMove1ViolationVisualizationManager.Instance;
                }
                var dummy3 = GUI.SafeMove_1.SafeMoveViolationsHandler.Instance;

                SafeMoveRibbonTab = new RibbonTab("SafeMoveConfigurationTab", "Visual SafeMove");

                GUI.ViewModels.SafeMoveToolWindowDataContext safeMoveToolWindowDataContext = new GUI.SafeMove_1.SafeMoveToolWindowDataContext();

                ToolWindow safeMoveToolWindow = new ToolWindow("SaveMove1_ToolWindow") { Caption = "SafeMove", DefaultTabVisibility = false };
                safeMoveToolWindow.SetTabVisibility(SafeMoveRibbonTab, true);
                safeMoveToolWindow.CloseButtonBehavior = CloseButtonBehavior.HideOnClose;
                safeMoveToolWindow.Control = new GUI.Windows.SafeMoveToolWindowWinForms(safeMoveToolWindowDataContext);
                UIEnvironment.Windows.AddTabbed(safeMoveToolWindow, UIEnvironment.Windows["ObjectBrowser"] as ToolWindow);

                ToolWindow safeMovePropertiesToolWindow = new ToolWindow("SafeMove1_PropertiesToolWindow") { Caption = GUI.Translation.TranslatableStrings.Instance.CAPTION_SafeMovePropertiesWindow, DefaultTabVisibility = false };
                safeMovePropertiesToolWindow.SetTabVisibility(SafeMoveRibbonTab, true);
                safeMovePropertiesToolWindow.CloseButtonBehavior = CloseButtonBehavior.HideOnClose;
                safeMovePropertiesToolWindow.Control = new GUI.Windows.SafeMovePropertiesToolWindowWinForms(safeMoveToolWindowDataContext);
                safeMovePropertiesToolWindow.PreferredSize = new System.Drawing.Size(260, 100);
                UIEnvironment.Windows.AddDocked(safeMovePropertiesToolWindow, DockStyle.Left);



                var ribbonActiveMechanicalUnitGroup = new GUI.SafeMoveBase.RibbonGroups.RibbonActiveMechanicalUnitGroup<SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel>(SafeMoveRibbonTab);

                var ribbonGroupConfiguration = new RibbonGroupConfiguration(SafeMoveRibbonTab);
                var ribbonGroupCreateGeometry = new RibbonGroupCreateGeometry(SafeMoveRibbonTab);
                var ribbonGroupSimulation = new RibbonGroupAutoGenerateFromSimulation(SafeMoveRibbonTab);
                var ribbonGroupTools = new RibbonGroupTools(SafeMoveRibbonTab);

                var ribbonGroupOptions = new GUI.SafeMoveBase.RibbonGroups.RibbonGroupOptions(SafeMoveRibbonTab);
#if DEBUG
                var ribbonGroupDebug = new RibbonGroupDebug(SafeMoveRibbonTab);
#endif

                var ribbonGroupClose = new GUI.SafeMoveBase.RibbonGroups.RibbonGroupClose<SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel>(SafeMoveRibbonTab, typeof(SafeMove2AddIn.GUI.SafeMove_1.SafetyControllerConfigurationViewModel));
                ribbonGroupClose.CloseClicked += new EventHandler(async (o, a) =>
                {
                    if (!(await SaveChangesV1()))
                        return;

                    SafetyControllerManager.Instance.DeactivateSafeMoveVersion(SafetyControllerManager.SafeMoveControllerVersion.Version_1);


                    if (SafeMoveRibbonTabGroup.RibbonTabs.Count <= 1)
                    {
                        UIEnvironment.VisibleRibbonContextualTabs.Remove(SafeMoveRibbonTabGroup);
                    }

                    SafeMoveRibbonTabGroup.RibbonTabs.Remove(SafeMoveRibbonTab);
                    SafeMoveSelection.ClearSelection(SelectionReason.Other);

                    if (UIEnvironment.Windows.Contains(ViolationsWindow))
                        UIEnvironment.Windows.Remove(ViolationsWindow);

                });

                RibbonTab rapidSimulate = UIEnvironment.RibbonTabs.FirstOrDefault(r => r.Id.Equals("Controller"));


                ViolationsWindow = new ToolWindow("SafeMove_ViolationsWindow") { Caption = GUI.Translation.TranslatableStrings.Instance.CAPTION_SafeMoveViolationsWindow, DefaultTabVisibility = false };
                
                if(NGACSafetyRibbonTab != null)
                    ViolationsWindow.SetTabVisibility(NGACSafetyRibbonTab, true);

                ViolationsWindow.SetTabVisibility(SafeMoveRibbonTab, true);

                if (rapidSimulate != null)
                    ViolationsWindow.SetTabVisibility(rapidSimulate, true);

                ViolationsWindow.CloseButtonBehavior = CloseButtonBehavior.HideOnClose;
                ViolationsWindow.Control = new GUI.Windows.SafeMoveViolationsWinForms(new GUI.ViewModels.SafeMoveViolationsDataContexBase());

                SafeMoveViolations.Instance.ActiveViolationChanged += delegate (object o, EventArgs a)
                {
                    ViolationsWindow.ActiveTab = true;
                };

                CommandBarButton visualSafeMove = CommandBarButton.FromID("VisualSafeMove");
                if (visualSafeMove != null)
                {
                    visualSafeMove.ResolveSubscriber = false;
                    visualSafeMove.DefaultEnabled = false;

                    visualSafeMove.UpdateCommandUI += new UpdateCommandUIEventHandler((o, a) =>
                    {
                        a.Enabled = a.Enabled || SafetyControllerManager.Instance.AnySafetyControllerPresentInRS;
                    });
                    visualSafeMove.ExecuteCommand += new ExecuteCommandEventHandler((o, a) =>
                    {
                        if (SafetyControllerManager.Instance.AnySafetyControllerPresentInRS)
                        {

                            if (!SafeMoveRibbonTabGroup.RibbonTabs.Contains(SafeMoveRibbonTab))
                            {
                                SafeMoveRibbonTabGroup.RibbonTabs.Add(SafeMoveRibbonTab);
                                SafetyControllerManager.Instance.ActivateSafeMoveVersion(SafetyControllerManager.SafeMoveControllerVersion.Version_1);

                                if (!UIEnvironment.VisibleRibbonContextualTabs.Contains(SafeMoveRibbonTabGroup))
                                {
                                    UIEnvironment.VisibleRibbonContextualTabs.Add(SafeMoveRibbonTabGroup);
                                }

                                if (!UIEnvironment.Windows.Contains(ViolationsWindow))
                                    UIEnvironment.Windows.AddTabbed(ViolationsWindow, UIEnvironment.Windows["Output"] as ToolWindow);
                            }
                            UIEnvironment.ActiveRibbonTab = SafeMoveRibbonTab;
                        }
                    });
                }

                UIEnvironment.Exiting += new CancelEventHandler(UIEnvironment_Exiting);

                UIEnvironment.RibbonContextualTabs.Add(SafeMoveRibbonTabGroup);

                UIEnvironment.Windows.Added += Windows_Added;

                var scm = SafetyControllerManager.Instance;
            }
            catch (Exception ex)
            {
                Project.UndoContext.CancelUndoStep(CancelUndoStepType.RollBack);

                ApplicationLogger.LogException(ex, false);
                Logger.AddMessage(new LogMessage(ex.ToString(), LoggerCategory, LogMessageSeverity.Error));
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }

        private async void UIEnvironment_Exiting(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!(await SaveChangesV1()))
                e.Cancel = true;

        } 

        private async Task<bool> SaveChangesV1()
        {
            try
            {
                foreach (SafeMove2AddIn.GUI.SafeMove_1.SafetyControllerConfigurationViewModel vm in SafetyControllerManager.Instance.Controllers.Where(c => c is SafeMove2AddIn.GUI.SafeMove_1.SafetyControllerConfigurationViewModel))
                {
                    try
                    {
                        if (!(await vm.SaveChangesToFile()))
                            return false;
                    }
                    catch (Exception e)
                    {
                        ApplicationLogger.LogException(e);
                        return false;
                    }
                }
            }
            catch (InvalidOperationException e)
            {
                ApplicationLogger.LogException(e);
            }

            return true;
        }

        private void Windows_Added(object sender, WindowCollectionChangedEventArgs e)
        {
            if (ValleTia.GUISupport.AppConfiguration.FeatureLevel != FeatureLevel.Basic)
            {
                UpdateOnlineMonitorVisibility(e.Window);
            }
        }

        private void UpdateOnlineMonitorVisibility(Window window)
        {
            if (window.Control.GetType() == typeof(ValleTia.OnlineMonitor.OnlineMonitorCtrl))
            {
                if (SafeMoveRibbonTab != null)
                {
                    window.SetTabVisibility(SafeMoveRibbonTab, true);
                }
                if (NGACSafetyRibbonTab != null)
                {
                    window.SetTabVisibility(NGACSafetyRibbonTab, true);
                }
            }
        }


    }
}
