/*
 * Frame selector that puts the local frame first unless the feature level is Basic, then selects
 * the first item, or null when there is none.
 */
using ValleTia.GUISupport;
using System.Linq;

namespace SafeMove2AddIn
{
    class LocalOnlyRefCoordSysEx : RefCoordSysEx
    {
        public LocalOnlyRefCoordSysEx() :
            base()
        {
            if (AppConfiguration.FeatureLevel != FeatureLevel.Basic)
            {
                Items.Insert(0, LocalRefCoordSystemItem.Instance);
            }

            Current = Items.FirstOrDefault();
        }
    }
}
