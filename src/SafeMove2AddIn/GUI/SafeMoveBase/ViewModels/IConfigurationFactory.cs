using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// Interface for a configuration factory
    /// </summary>
    internal interface IConfigurationFactory
    {
        /// <summary>
        /// Retrieves an data model instance
        /// </summary>
        /// <param name="tool">The tool</param>
        /// <returns></returns>
        object GetDataModel(ToolViewModel tool);

        /// <summary>
        /// Creates a ToolViewModel given the dataModel
        /// </summary>
        /// <param name="dataModel">The data model to use</param>
        /// <returns>The created ToolViewModel</returns>
        ToolViewModel CreateTool(object dataModel);

        /// <summary>
        /// Create an empty tool
        /// </summary>
        /// <returns></returns>
        ToolViewModel CreateEmptyTool(int id);

        /// <summary>
        /// Creates a ToolViewModel from a Tool mounted on a mechanism and with a offset
        /// </summary>
        /// <param name="id">The tool id</param>
        /// <param name="toolMechanism">The tool mechanism</param>
        /// <param name="offset">The offset</param>
        /// <param name="toolData">The toolData</param>
        /// <returns></returns>
        ToolViewModel EncapsulateTool(int id, Mechanism toolMechanism, Matrix4 offset, ToolDataViewModel toolData);

        /// <summary>
        /// Create a joint limit
        /// </summary>
        /// <param name="jointId">The id for the joint that has a limit</param>
        /// <param name="lowerBound">Lower bound</param>
        /// <param name="upperBound">Upper bound</param>
        JointLimitViewModel CreateJointLimit(int jointId, double lowerBound, double upperBound);
    }
}
