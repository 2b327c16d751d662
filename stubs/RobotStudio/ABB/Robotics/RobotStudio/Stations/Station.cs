// Stand-in for RobotStudio's SDK: Station, its attachments and the controllers placed in it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace ABB.Robotics.RobotStudio.Stations
{
    /// <summary>The open station: graphic components, virtual controllers, temporary graphics.</summary>
    public class Station : Project
    {
        private readonly List<GraphicComponent> graphicComponents = new List<GraphicComponent>();
        private RsTask activeTask;

        public Station()
        {
            Transform = new Transform(null, null, null);
            UCS = new Transform(null, null, () => UCSChanged?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>The active project if it is a station; setting it makes the station the active project.</summary>
        public static Station ActiveStation
        {
            get => ActiveProject as Station;
            set => ActiveProject = value;
        }

        public event EventHandler ActiveTaskChanged;
        public event EventHandler UCSChanged;

        public RsTask ActiveTask
        {
            get => activeTask;
            set
            {
                if (activeTask == value) return;
                activeTask = value;
                ActiveTaskChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public List<RsIrc5Controller> Irc5Controllers { get; } = new List<RsIrc5Controller>();
        public List<Attachment> Attachments { get; } = new List<Attachment>();
        public TemporaryGraphicCollection TemporaryGraphics { get; } = new TemporaryGraphicCollection();
        public Transform Transform { get; }

        /// <summary>The user coordinate system; setting its Matrix raises <see cref="UCSChanged"/>.</summary>
        public Transform UCS { get; }

        /// <summary>Places a part or mechanism in the station (its Parent becomes the station).</summary>
        public void AddGraphicComponent(GraphicComponent component)
        {
            component.Parent = this;
            graphicComponents.Add(component);
        }

        public GraphicComponent[] FindGraphicComponentsByType(Type type) => graphicComponents.Where(type.IsInstanceOfType).ToArray();
    }

    /// <summary>Something that can be attached to another object (parts, mechanisms).</summary>
    public interface IAttachableChild { }

    public class Attachment : ProjectObject
    {
        public IAttachableChild AttachmentChild { get; }
    }

    /// <summary>A virtual controller in the station.</summary>
    public class RsIrc5Controller : ProjectObject
    {
        private readonly List<RsMechanicalUnit> mechanicalUnits = new List<RsMechanicalUnit>();
        private readonly List<RsTask> tasks = new List<RsTask>();

        public RsIrc5Controller(string systemId) { SystemId = systemId; }

        /// <summary>Raised by <see cref="StartAsync"/>: the host restarts the virtual controller.</summary>
        public event EventHandler Started;

        public string SystemId { get; }
        public IEnumerable<RsMechanicalUnit> MechanicalUnits => mechanicalUnits;
        public IEnumerable<RsTask> Tasks => tasks;

        public RsMechanicalUnit AddMechanicalUnit(string name, Mechanism mechanism)
        {
            var unit = new RsMechanicalUnit(name, mechanism);
            mechanicalUnits.Add(unit);
            return unit;
        }

        /// <summary>Adds a motion task driving the mechanism and the additional ones, such as external axes (each one's Task becomes this task).</summary>
        public RsTask AddTask(Mechanism mechanism, params Mechanism[] additionalMechanisms)
        {
            var task = new RsTask(this, mechanism);
            mechanism.Task = task;
            foreach (var additional in additionalMechanisms)
                additional.Task = task;
            tasks.Add(task);
            return task;
        }

        public Task StartAsync()
        {
            Started?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }
    }

    public class RsMechanicalUnit : ProjectObject
    {
        internal RsMechanicalUnit(string name, Mechanism mechanism)
        {
            Name = name;
            Mechanism = mechanism;
        }

        public string Name { get; }
        public Mechanism Mechanism { get; }
    }

    /// <summary>A motion task of a virtual controller.</summary>
    public class RsTask : ProjectObject
    {
        private Matrix4 frame = Matrix4.Identity;
        private RsToolData activeTool;

        internal RsTask(RsIrc5Controller parent, Mechanism mechanism)
        {
            Parent = parent;
            Mechanism = mechanism;
        }

        public event EventHandler<ProjectObjectPropertyChangedEventArgs> ActiveToolChanged;

        public ProjectObject Parent { get; }
        public Mechanism Mechanism { get; }

        /// <summary>The task frame in world coordinates; setting it raises ProjectObjectChanged (Modified).</summary>
        public Matrix4 Frame
        {
            get => frame;
            set
            {
                frame = value;
                RaiseProjectObjectChanged(this, ProjectObjectChangeType.Modified);
            }
        }

        /// <summary>The active tool; its frame follows the first flange of the task's mechanism.</summary>
        public RsToolData ActiveTool
        {
            get => activeTool;
            set
            {
                activeTool = value;
                if (value != null) value.OwnerTask = this;
                ActiveToolChanged?.Invoke(this, new ProjectObjectPropertyChangedEventArgs());
            }
        }
    }

    public class RsToolData : ProjectObject
    {
        /// <param name="frame">The tool frame (TCP) relative to the flange.</param>
        public RsToolData(string name, Matrix4 frame)
        {
            Name = name;
            Frame = new Transform(() => OwnerTask?.Mechanism.GetFlanges().FirstOrDefault()?.GlobalMatrix ?? Matrix4.Identity, null, null) { Matrix = frame };
        }

        public string Name { get; }
        public Transform Frame { get; }
        internal RsTask OwnerTask { get; set; }
    }
}
