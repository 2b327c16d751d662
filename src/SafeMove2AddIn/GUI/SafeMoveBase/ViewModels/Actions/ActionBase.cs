/*
 * Base for tool-window action view models: each records the type of object it acts on and exposes
 * a replaceable Target and a Caption that raises a change notification whenever a derived class
 * sets it.
 */
using System;
using System.ComponentModel;
using SafeMoveCommon.GUI.ViewModels;
using SafeMove2AddIn.GUI.ViewModels;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Actions
{
    internal abstract class ActionBase : ViewModelBase, IActionViewModel, INotifyPropertyChanged
    {
        string caption;

        public abstract object Target
        {
            get;
            set;
        }

        public Type TargetBaseType
        {
            get;
            private set;
        }

        public string Caption
        {
            get { return caption; }
            protected set
            {
                caption = value;
                RaisePropertyChanged("Caption");
            }
        }

        public ActionBase(Type targetBaseType)
        {
            // Set only here; the private setter keeps it fixed for the action's lifetime.
            TargetBaseType = targetBaseType;
        }
    }
}
