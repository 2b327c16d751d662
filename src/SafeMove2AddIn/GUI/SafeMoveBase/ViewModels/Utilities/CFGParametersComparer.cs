/*
 * Holds one parameter difference as a path, a parameter name and old and new values, and formats
 * it as one tab-separated line; the comparer class beside it declares no members.
 */
namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Utilities
{
    internal abstract class CFGParametersComparer
    {
    }

    internal class ParameterDiff
    {
        public string Path { get; private set; }
        public string ParameterName { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }

        public ParameterDiff(string path, string parameterName, object oldValue, object newValue)
        {
            Path = path;
            ParameterName = parameterName;
            OldValue = oldValue;
            NewValue = newValue;
        }
        
        public override string ToString()
        {
            // Example: path "A.B", name "Speed", old 1 and new 2 give "A.B.Speed:", a tab, "1", a
            // tab and "2".
            return Path + "." + ParameterName + ":\t" + OldValue.ToString() + "\t" + NewValue.ToString();
        }
    }
}
