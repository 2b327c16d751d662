/*
 * Version 1.1 robot view model that adds an elbow offset to the 1.0 robot. The factory constructs
 * the robot and awaits its controller values. Initialize forwards the ElbowOffset visibility
 * events, so the robot's geometry and label visibility mirror the elbow offset. LoadConfig
 * converts the stored offset from millimetres to metres after a validation check, and GetDataModel
 * converts it back.
 */
namespace SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels
{
using SafeMove2AddIn.GUI.Undo;
using System.Xml.Serialization;
    using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using ABB.Robotics.Math;
using RobotStudio.Services.RobApi;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
using SafeMove2AddIn.GUI.SafeMoveBase.Commands;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.GUI.Collections;
using SafeMoveConfigurations.Versions._1;
    using System.Threading.Tasks;

    internal class RobotViewModel : SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.RobotViewModel
    {
        /// <summary>
        /// Create a new Robot to be used in the GUI.
        /// Loads all configuration values from the robot controller.
        /// Does not sync with robot automatically.
        /// </summary>
        /// <param name="name">The name of the robot (as provided by the robot controller).</param>
        /// <param name="mechanicalUnitName">The mechnanial unit name of the robot (as provided by the robot controller).</param>
        /// <param name="connection">The connection to the robot controller.</param>
        /// <returns>A new <see cref="RobotViewModel"/>.</returns>
        internal static async Task<SafeMoveBase.ViewModels.RobotViewModel>
                                CreateEmptyRobot(RobControllerConnection connection, MechanicalUnitGroupViewModel mechanicalUnitGroupViewModel, string name, string mechanicalUnitName)
        {
            var robot = new RobotViewModel(mechanicalUnitGroupViewModel, name, mechanicalUnitName);
            // Values are read from the controller before the robot is returned; Initialize is not
            // called here.
            await robot.ReadCFGValues(connection);
            return robot;
        }


        public override bool IsGeometryVisible
        {
            // Geometry visibility is held by the elbow offset; the setter also raises this robot's
            // own change event.
            get { return ElbowOffset.IsGeometryVisible; }
            set
            {
                ElbowOffset.IsGeometryVisible = value;
                RaiseGeometryVisibilityChanged();
            }
        }

        public override bool IsLabelVisible
        {
            // Label visibility is delegated to the elbow offset in the same way.
            get { return ElbowOffset.IsLabelVisible; }
            set
            {
                ElbowOffset.IsLabelVisible = value;
                RaiseLabelVisibilityChanged();
            }
        }

        /// <remarks>Do not use; use <see cref="CreateEmptyRobot"/> instead.</remarks>
        protected RobotViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, string name, string mechanicalUnitName)
                    : base(mechanicalUnitGroup, name,  mechanicalUnitName, overrideElbowOffset: false)
        {
        }

        public override void Initialize()
        {
            // Base initialization runs first. The handlers then forward visibility changes made
            // directly on ElbowOffset, so listeners on the robot see them too.
            base.Initialize();

            ElbowOffset.GeometryVisibilityChanged += (o, a) => RaiseGeometryVisibilityChanged();
            ElbowOffset.LabelVisibilityChanged += (o, a) => RaiseLabelVisibilityChanged();
        }

        public override void LoadConfig(Robot robot)
        {
            base.LoadConfig(robot);

            // A missing elbow offset leaves the current position untouched.
            if (robot.Robot_ElbowOffset != null)
            {
                // Stored values are in millimetres; for example, Pos_X = 150 becomes 0.15 m.
                var value = new ABB.Robotics.Math.Vector3(
                    UnitConverter.ConvertMilliMeterToMeter(robot.Robot_ElbowOffset.Pos_X),
                    UnitConverter.ConvertMilliMeterToMeter(robot.Robot_ElbowOffset.Pos_Y),
                    UnitConverter.ConvertMilliMeterToMeter(robot.Robot_ElbowOffset.Pos_Z));
                // Validation receives both the current and the new value, so it must run before
                // the assignment below overwrites the current one.
                warnings.ValidateParameter(
                    TranslatableStrings.Instance.Text_CFGParameter_ElbowOffset,
                    ElbowOffset.Position.Vector3, value, null);
                ElbowOffset.Position.Vector3 = value;
            }
        }

        internal override SafeMoveConfigurations.Versions._1.Robot GetDataModel()
        {
            SafeMoveConfigurations.Versions._1.Robot config = base.GetDataModel();
            // The elbow offset is always written, converted back to millimetres; for example, 0.15
            // m gives Pos_X = 150.
            config.Robot_ElbowOffset = new Robot_ElbowOffset
            {
                Pos_X = UnitConverter.ConvertMeterToMilliMeter(ElbowOffset.Position.Vector3.x),
                Pos_Y = UnitConverter.ConvertMeterToMilliMeter(ElbowOffset.Position.Vector3.y),
                Pos_Z = UnitConverter.ConvertMeterToMilliMeter(ElbowOffset.Position.Vector3.z),
            };
            return config;
        }
    }
}
