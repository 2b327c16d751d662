/*
 * Finds, and caches per mechanism UniqueId, the correction matrix for a robot's elbow joint. The
 * mechanism is posed with every joint at zero, and the elbow joint's transform is read there. The
 * current joint values are restored afterwards.
 */
namespace SafeMove2AddIn
{
    using System.Collections.Generic;

    using ABB.Robotics.RobotStudio.Stations;
    using ABB.Robotics.Math;

    using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

    using SafeMoveCommon.Miscellaneous;

    /// <summary>
    /// Gets correction matrix for the elbow joint in joint coordinates.
    /// </summary>
    static class ElbowMatrixCorrection
    {
        private static Dictionary<string, Matrix4> mechanismToMatrixDict;

        static ElbowMatrixCorrection()
        {
            mechanismToMatrixDict = new Dictionary<string, Matrix4>();
        }

        /// <summary>
        /// Gets the elbow matrix in joint coords.
        /// </summary>
        /// <param name="mechanism">The mechanism.</param>
        /// <param name="robot">The robot safety configuration.</param>
        /// <returns>The correction matrix.</returns>
        internal static Matrix4 GetElbowMatrixInJointCoords(Mechanism mechanism, RobotViewModel robot)
        {
            Matrix4 correction;

            if (mechanismToMatrixDict.TryGetValue(mechanism.UniqueId, out correction))
            {
                return correction;
            }

            // The placeholder is cached before the pose changes, so the mechanism's UniqueId
            // already has an entry while the elbow transform is computed.
            mechanismToMatrixDict.Add(mechanism.UniqueId, Matrix4.Identity);

            double[] jointValues = mechanism.GetJointValues();

            try
            {
                // A fresh array of the same length holds only zeros, giving the zero pose.
                mechanism.SetJointValues(new double[jointValues.Length], false);

                Matrix4 elbowTransform = mechanism.GetJointTransform(robot.GetMechanismJointId(robot.ElbowJointId));
                Matrix4 inverse = elbowTransform;
                inverse.InvertRigid();

                Matrix4 translation = Matrix4.Identity;
                translation.Translation = elbowTransform.Translation;

                // For elbow transform [R|t], the inverse is [Rᵀ|−Rᵀt]; multiplying by [I|t]
                // cancels the translation, leaving the pure rotation Rᵀ.
                correction = inverse * translation;
            }
            finally
            {
                // Runs even if reading the transform throws, so the mechanism is returned to the
                // pose it had before the call.
                mechanism.SetJointValues(jointValues, false);
            }

            mechanismToMatrixDict[mechanism.UniqueId] = correction;
            return correction;
        }
    }
}
