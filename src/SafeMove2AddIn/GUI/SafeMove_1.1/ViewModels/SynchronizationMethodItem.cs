/*
 * Adds a software synchronization choice to the 1.0 synchronization method items, as one shared
 * static instance.
 */
namespace SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels
{
    using SafeMove2AddIn.GUI.Translation;

    internal class SynchronizationMethodItem : SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.SynchronizationMethodItem
    {
        /// <inheritdoc />
        protected SynchronizationMethodItem(string name)
            : base(name, false)
        {
        }

        /// <summary>
        /// SynchronizationViewModel compares against this by reference, so this single instance
        /// must be the one used.
        /// </summary>
        public static readonly SynchronizationMethodItem SoftwareSynchronization
            = new SynchronizationMethodItem(TranslatableStrings.Instance.NAME_SynchronizationSoftware);
    }
}
