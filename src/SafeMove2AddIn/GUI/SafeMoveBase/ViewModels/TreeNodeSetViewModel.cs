/*
 * Tree collection of safe function set items that also exposes its backing set in typed form. When
 * InitializeConfigurationCategory runs, the list it receives is cast to SafeFunctionSet<T> and
 * stored in Items, and only then does the base handling run.
 */
using SafeMoveCommon.Collections;

using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;

using System;


using System.Windows;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using SafeMove2AddIn.GUI.Collections;

using SafeMoveCommon.UndoRedo;
using SafeMove2AddIn.GUI.Utilities;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.Controllers.ConfigurationDomain;
using SafeMove2AddIn.OnlineMonitorAddIn.OnlineMonitor;
using RobotStudio.Services.RobApi;
using System.Collections.Concurrent;
using System.Security.Policy;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    using UI = ABB.Robotics.RobotStudio.UI;

    internal class TreeNodeSetViewModel<T> : TreeNodeCollectionViewModel<T>, IHasSafeFunctionSet<T> where T : UI.WpfTreeNode, IDisposable, ISafeFunctionSetItem
    {
        /// <summary>
        /// Null until InitializeConfigurationCategory has run.
        /// </summary>
        public SafeFunctionSet<T> Items { get; private set; }

        public TreeNodeSetViewModel(IUndoableObject undoRedoParent) : base(undoRedoParent) { }

        public TreeNodeSetViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, SafeFunctionSet<T> set) : base(undoRedoParent, mechanicalUnitGroup, set) { }

        protected override void InitializeConfigurationCategory(MechanicalUnitGroupViewModel mechanicalUnitGroup, NotificationEnumerable<T> list)
        {
            // The cast throws InvalidCastException if the list is any other NotificationEnumerable
            // type. Assigning before the base call means Items is already set while the base
            // method runs.
            Items = (SafeFunctionSet<T>)list;

            base.InitializeConfigurationCategory(mechanicalUnitGroup, list);
        }
    }
}
