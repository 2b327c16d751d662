/*
 * Models a selectable reference coordinate system. A container holds a list of items and one
 * current item, and re-raises the current item's matrix changes as its own CurrentMatrixChanged
 * event, so listeners follow both a switch of item and a move of that item's frame. Items report a
 * global 4x4 matrix; transform-based items read it from a Transform and fall back to identity when
 * there is none. The world item is one static instance that uses the active station's transform
 * and signals a change on any transform update or project switch.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;

namespace SafeMove2AddIn
{
    public class RefCoordSysEx : INotifyPropertyChanged, IDisposable
    {
        private RefCoordSysItemEx current;

        /// <summary>
        /// Events start with an empty handler so they can be raised without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (o, a) => { };

        public event EventHandler CurrentMatrixChanged = (o, a) => { };

        public ObservableCollection<RefCoordSysItemEx> Items { get; private set; }

        public RefCoordSysItemEx Current
        {
            get
            {
                return current;
            }
            set
            {
                // Setting the item that is already current raises nothing and leaves subscriptions
                // as they are.
                if (current == value)
                    return;

                // Unsubscribing from the old item first means a former current item can no longer
                // raise CurrentMatrixChanged; the helpers skip null. Both events fire after the
                // switch, so handlers read the new item.
                UnregisterCurrentItemEvents(current);
                current = value;
                RegisterCurrentItemEvents(current);

                RaisePropertyChanged("Current");
                RaiseCurrentMatrixChanged();
            }
        }

        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        protected void RaiseCurrentMatrixChanged()
        {
            CurrentMatrixChanged(this, EventArgs.Empty);
        }

        public RefCoordSysEx()
        {
            Items = new ObservableCollection<RefCoordSysItemEx>();
        }

        protected virtual void RegisterCurrentItemEvents(RefCoordSysItemEx item)
        {
            if (item != null)
                item.GlobalMatrixChanged += current_GlobalMatrixChanged;
        }

        protected virtual void UnregisterCurrentItemEvents(RefCoordSysItemEx item)
        {
            if (item != null)
                item.GlobalMatrixChanged -= current_GlobalMatrixChanged;
        }

        /// <summary>
        /// Forwards the current item's matrix change; besides setting Current, this is the only
        /// path that raises CurrentMatrixChanged.
        /// </summary>
        void current_GlobalMatrixChanged(object sender, EventArgs e)
        {
            RaiseCurrentMatrixChanged();
        }

        /// <summary>
        /// Disposes each item in Items.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in Items)
            {
                item.Dispose();
            }
        }
    }

    public abstract class RefCoordSysItemEx : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged = (o, a) => { };
        public event EventHandler GlobalMatrixChanged = (o, a) => { };

        public abstract Matrix4 GlobalMatrix { get; }

        private string text;


        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                RaisePropertyChanged("Text");
            }
        }
        /// <summary>
        /// Always true here; subclasses can override it.
        /// </summary>
        public virtual bool IsValid
        { get { return true; } }

        public RefCoordSysItemEx(string text)
        {
            Text = text;
        }

        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// PropertyChanged for GlobalMatrix is raised before GlobalMatrixChanged, so both bindings
        /// and the container's listener learn of the update.
        /// </summary>
        protected void RaiseGlobalMatrixChanged()
        {
            RaisePropertyChanged("GlobalMatrix");
            GlobalMatrixChanged(this, EventArgs.Empty);
        }

        public abstract void Dispose();
    }

    public abstract class TransformRefCoordSysItemEx : RefCoordSysItemEx
    {
        protected abstract Transform Transform { get; }


        public override Matrix4 GlobalMatrix
        {
            get
            {
                // With no transform, for example no active station for the world item, the
                // identity matrix is returned so callers always get a matrix.
                if (Transform == null)
                    return Matrix4.Identity;

                return Transform.GlobalMatrix;
            }
        }

        public TransformRefCoordSysItemEx(string text) : base(text)
        {
            // This static event reports changes on every project object, so any transform update
            // anywhere raises GlobalMatrixChanged on this item, whether or not it concerns this
            // item's Transform.
            ABB.Robotics.RobotStudio.ProjectObject.ProjectObjectChanged += Project_ProjectObjectChanged;
        }

        void Project_ProjectObjectChanged(object sender, ABB.Robotics.RobotStudio.ProjectObjectChangedEventArgs e)
        {
            if (e.ChangeType == ABB.Robotics.RobotStudio.ProjectObjectChangeType.TransformUpdated)
                RaiseGlobalMatrixChanged();
        }
    }

    public class WorldRefCoordSystemItem : TransformRefCoordSysItemEx
    {
        public static WorldRefCoordSystemItem Instance { get; private set; }

        /// <summary>
        /// Creates the single instance on first use of the type; the private constructor keeps
        /// other code from creating more.
        /// </summary>
        static WorldRefCoordSystemItem()
        {
            Instance = new WorldRefCoordSystemItem(GUI.Translation.TranslatableStrings.Instance.Text_RefCoordSys_World);
        }

        protected override Transform Transform
        {
            get
            {
                Station active = Station.ActiveStation;
                if (active != null)
                    return active.Transform;

                return null;
            }
        }

        private WorldRefCoordSystemItem(string text)
            : base(text)
        {
            // A project switch changes the active station, and with it the world matrix, without a
            // transform update event, so it is signalled separately.
            ABB.Robotics.RobotStudio.Project.ActiveProjectChanged += Station_ActiveProjectChanged;
        }

        /// <summary>
        /// Removes the project-change subscription added in the constructor.
        /// </summary>
        public override void Dispose()
        {
            ABB.Robotics.RobotStudio.Project.ActiveProjectChanged -= Station_ActiveProjectChanged;
        }

        void Station_ActiveProjectChanged(object sender, EventArgs e)
        {
            RaiseGlobalMatrixChanged();
        }
    }
}
