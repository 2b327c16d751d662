/*
 * Lets the user enter a 3D offset and apply it to a zone as one undoable step named by the
 * translated undo text. The offset starts at zero and is expressed in the zone's task frame
 * reference system.
 */
using ABB.Robotics.Math;
using SafeMoveCommon;
using SafeMoveCommon.Collections;
using SafeMoveCommon.Math;
using SafeMoveCommon.GUI;
using RobotStudio.Services.RobApi;
using ABB.Robotics.RobotStudio.Diagnostics;
using System.Windows;

using SafeMove2AddIn.GUI.ViewModels.Math;

using SafeMove2AddIn.GUI.Translation;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Actions
{
    internal class ZoneTranslateActionViewModel : ZoneActionBase
    {
        public ZoneTranslateActionViewModel(ZoneViewModel zone)
            : base(zone, TranslatableStrings.Instance.CAPTION_Action_ZoneTranslateFormat)
        {
            // The zone's group supplies both the frame the vector is shown in and the reference
            // systems offered for it, so the zone must be non-null here.
            Translation = new Vector3ViewModel(null, new Vector3(), Zone.MechanicalUnitGroup.TaskFrameRefCoordSys,
                new SafeMoveRefCoordSysEx(Zone.MechanicalUnitGroup));

            TranslateCommand = new Command(Translate, CanTranslate);
        }

        public Vector3ViewModel Translation
        {
            get; private set;
        }

        public Command TranslateCommand
        {
            get;
            private set;
        }

        private bool CanTranslate(object obj)
        {
            return Zone != null;
        }

        void Translate(object obj)
        {
            // Only X and Y move the vertices; Z shifts top and bottom together.
            Zone.Translate(Translation.Vector3, TranslatableStrings.Instance.UNDO_ZoneTranslate);
        }
    }
}
