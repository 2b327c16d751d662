/*
 * Provides the single NumberingSystem instance for this version, created in the static
 * constructor, and sets a number range for each kind of item. For example, zone numbering gets the
 * bounds 1 and 8, and standstill numbering gets 1 and 4.
 */
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    internal class NumberingSystem : SafeMoveBase.ViewModels.NumberingSystem
    {
        public static NumberingSystem Instance { get; private set; }

        static NumberingSystem()
        {
            Instance = new NumberingSystem();
        }

        /// <summary>
        /// The constructor is protected, so only the static constructor or a subclass creates an
        /// instance.
        /// </summary>
        protected NumberingSystem()
        {
            JointNumbering = new JointNumberRange(1, 9);
            ToolNumbering = new NumberRange(1, 1);
            ZoneNumbering = new NumberRange(1, 8);
            StandstillNumbering = new NumberRange(1, 4);
            AxesRangeNumbering = new NumberRange(1, 8);

            AxesSpeedNumbering = new NumberRange(0, 1);
            ToolSpeedNumbering = new NumberRange(0, 1);
            OperationalSafetyRangeNumbering = new NumberRange(0, 1);
            ToolOrientationNumbering = new NumberRange(0, 0);
        }
    }
}
