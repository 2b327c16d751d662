namespace ValleTia.GUISupport
{
    using System.Windows;

    /// <summary>
    /// Holds no state; the constructor does nothing.
    /// </summary>
    internal class WpfTreeNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WpfTreeNode"/> class.
        /// </summary>
        public WpfTreeNode()
        {
            
        }
    }
}
