/*
 * Singleton 1.1 numbering system, created once by the static constructor, that replaces only the
 * inherited ToolNumbering range.
 */
namespace SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels
{
    using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
    using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;

    /// <inheritdoc />
    internal class NumberingSystem : SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.NumberingSystem
    {
        public static NumberingSystem Instance { get; private set; }

        static NumberingSystem()
        {
            Instance = new NumberingSystem();
        }

        private NumberingSystem()
        {
            // The 1.1 mechanical unit group sizes its tool set from this range's Count and Offset.
            ToolNumbering = new NumberRange(0, 4);
        }
    }
}
