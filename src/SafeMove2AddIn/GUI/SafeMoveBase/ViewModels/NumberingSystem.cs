/*
 * Describes numbering ranges, each given as an offset and a count, for joints, tools, zones and
 * other kinds of safety items. NumberingSystem has only a protected constructor and protected
 * setters, so only a derived type can create one and assign its ranges. JointNumberRange adds a
 * flag for whether locked joints are included.
 */
using RobotStudio.Services.RobApi.Rapid;
using SafeMoveCommon.Collections;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    class NumberRange
    {
        public int Offset { get; private set; }
        public int Count { get; private set; }

        public NumberRange(int offset, int count)
        {
            Offset = offset;
            Count = count;
        }
    }

    class JointNumberRange : NumberRange
    {
        public bool IncludeLockedJoints { get; private set; }

        /// <summary>
        /// The start argument becomes the inherited Offset.
        /// </summary>
        public JointNumberRange(int start, int count, bool includeLockedJoints = false)
            :base(start, count)
        {
            IncludeLockedJoints = includeLockedJoints;
        }
    }

    class NumberingSystem
    {
        public JointNumberRange JointNumbering { get; protected set; }
        public NumberRange ToolNumbering { get; protected set; }
        public NumberRange ZoneNumbering { get; protected set; }
        public NumberRange StandstillNumbering { get; protected set; }
        public NumberRange AxesRangeNumbering { get; protected set; }
        public NumberRange ToolOrientationNumbering { get; protected set; }
        public NumberRange AxesSpeedNumbering { get; protected set; }
        public NumberRange ToolSpeedNumbering { get; protected set; }
        public NumberRange OperationalSafetyRangeNumbering { get; protected set; }

        /// <summary>
        /// Every range property stays null until a derived type assigns it.
        /// </summary>
        protected NumberingSystem()
        {
        }
    }
    
}
