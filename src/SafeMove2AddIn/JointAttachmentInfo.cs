/*
 * Describes where something sits on a mechanism and turns that into transform matrices. The
 * options are a numbered joint, the flange, the base, or nothing. A joint attachment maps its
 * group-wide joint id to a mechanism joint id when it is built, along with the id used to find the
 * parent link. Flange and base attachments leave both ids at -1. The private offset in mechanism
 * coordinates is the shared step: the link-coordinates result multiplies it on the left by the
 * inverse parent link transform, and the world result multiplies it on the left by the mechanism's
 * global matrix.
 */
using System.Linq;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

namespace SafeMove2AddIn
{
    internal class JointAttachmentInfo
    {
        #region Factory methods
        /// <summary>
        /// Shared instance with no mechanism and neither flange nor base set; the matrix methods
        /// compare against it by reference and return identity for it.
        /// </summary>
        public static JointAttachmentInfo None { get { return none; } }
        private static JointAttachmentInfo none = new JointAttachmentInfo(null, false, false);

        /// <summary>
        /// Base attachment: identity in mechanism coordinates and the mechanism's global matrix in
        /// world coordinates.
        /// </summary>
        public static JointAttachmentInfo Base(MechanismViewModel attachedToMechanism)
        {
            return new JointAttachmentInfo(attachedToMechanism, false, true);
        }

        /// <summary>
        /// Flange attachment: offsets come from the mechanism's first flange.
        /// </summary>
        public static JointAttachmentInfo Flange(MechanismViewModel attachedToMechanism)
        {
            return new JointAttachmentInfo(attachedToMechanism, true, false);
        }
        #endregion

        #region Properties

        /// <summary>
        /// 1-based joint id as passed in; -1 for None, flange and base attachments.
        /// </summary>
        public int JointId { get; private set; }
        public bool AttachToFlange { get; private set; }
        public bool AttachToBase { get; private set; }
        public bool AttachToElbow { get; private set; }
        public MechanismViewModel AttachedToMechanism { get; private set; }
        /// <summary>
        /// Joint id within AttachedToMechanism, mapped from JointId; GetJointTransform and the
        /// offset methods use it.
        /// </summary>
        public int MechanismJointId { get; private set; }
        /// <summary>
        /// Mechanism joint id whose parent link frame the link-coordinates offset uses, e.g.
        /// MechanismJointId 3 with no next joint gives 4.
        /// </summary>
        public int LinkMechanismJointId { get; private set; }
        #endregion

        #region  Constructors

        /// <summary>
        /// Asks the group which mechanism owns the joint, then passes that mechanism to the next
        /// constructor.
        /// </summary>
        public JointAttachmentInfo(MechanicalUnitGroupViewModel mechanicalUnitGroup, int jointId) : this(mechanicalUnitGroup.GetMechanism(jointId), jointId) { }

        public JointAttachmentInfo(MechanismViewModel attachedToMechanism, int jointId) : this(attachedToMechanism, jointId, false) { }

        /// <summary>
        /// Throws for jointId 0 or below, and dereferences attachedToMechanism at once, so it must
        /// not be null.
        /// </summary>
        protected JointAttachmentInfo(MechanismViewModel attachedToMechanism, int jointId, bool attachToElbow)
        {
            if (jointId <= 0)
                throw new System.ArgumentException("JointId start from 1");

            this.JointId = jointId;
            AttachToFlange = false;
            AttachToBase = false;
            AttachToElbow = attachToElbow;
            AttachedToMechanism = attachedToMechanism;
            MechanismJointId = this.AttachedToMechanism.GetMechanismJointId(jointId);

            int nextJointId;
            // Uses the following joint's mechanism id when the mechanism reports one; otherwise it
            // falls back to the next consecutive mechanism joint id.
            if (AttachedToMechanism.TryGetNextJointId(jointId, out nextJointId))
            {
                LinkMechanismJointId = AttachedToMechanism.GetMechanismJointId(nextJointId);
            }
            else
            {
                LinkMechanismJointId = MechanismJointId + 1;
            }
        }

        /// <summary>
        /// Used for None, flange and base; flange and base together throw. The joint ids are -1
        /// here, so only the two flags decide which matrix path is taken.
        /// </summary>
        protected JointAttachmentInfo(MechanismViewModel attachedToMechanism, bool attachToFlange, bool attachToBase)
        {
            if (attachToFlange && attachToBase)
            {
                throw new System.ArgumentException("Cannot attach to flange and base at the same time");
            }
            this.JointId = -1;
            this.LinkMechanismJointId = -1;
            this.MechanismJointId = -1;

            AttachToFlange = attachToFlange;
            AttachToBase = attachToBase;
            AttachedToMechanism = attachedToMechanism;

        }
        #endregion
        /// <summary>
        /// Flange gives the first flange's offset and throws if there is none; base gives identity;
        /// otherwise the joint transform for MechanismJointId. Unlike the offset methods, it
        /// applies no elbow correction and has no None or null guard.
        /// </summary>
        public virtual Matrix4 GetJointTransform(Mechanism mechanism)
        {
            if (AttachToFlange)
            {
                var flanges = mechanism.GetFlanges();
                if (flanges != null && flanges.Length > 0)
                {
                    return flanges.First().Offset;
                }
                throw new System.InvalidOperationException("The mechanism has no flanges");
            }
            else if (AttachToBase)
            {
                return Matrix4.Identity;
            }
            return mechanism.GetJointTransform(MechanismJointId);
        }

        /// <summary>
        /// Elbow attachments multiply the joint transform on the right by the elbow correction,
        /// which casts AttachedToMechanism to RobotViewModel. A flange attachment on a mechanism
        /// with no flanges falls through to identity.
        /// </summary>
        private Matrix4 GetOffsetMatrixInMechanismCoords(Mechanism mechanism)
        {
            if (this == None || mechanism == null)
                return Matrix4.Identity;

            if (AttachToFlange)
            {
                Flange[] flanges = mechanism.GetFlanges();
                if (flanges.Any())
                    return flanges.First().Offset;
            }
            else if (AttachToBase)
            {
                return Matrix4.Identity;
            }
            else
            {
                Matrix4 jointTransform = mechanism.GetJointTransform(MechanismJointId);
                if (AttachToElbow)
                {
                    jointTransform = jointTransform * ElbowMatrixCorrection.GetElbowMatrixInJointCoords(mechanism, (RobotViewModel)AttachedToMechanism);
                }
                return jointTransform;
            }

            return Matrix4.Identity;
        }

        /// <summary>
        /// Flange and base offsets come back unchanged, as does a joint offset when the mechanism
        /// finds no parent link for LinkMechanismJointId.
        /// </summary>
        public Matrix4 GetOffsetMatrixInLinkCoords(Mechanism mechanism)
        {
            Matrix4 jointTransform = GetOffsetMatrixInMechanismCoords(mechanism);

            if (!AttachToFlange && !AttachToBase)
            {
                GraphicComponent parentLink;
                if (!mechanism.GetParentLink(LinkMechanismJointId, out parentLink))
                    return jointTransform;

                Matrix4 parentLinkTransformInv = parentLink.Transform.Matrix;
                parentLinkTransformInv.InvertRigid();

                // Multiplying by the inverted link transform on the left gives the joint pose
                // relative to the parent link rather than to the mechanism.
                jointTransform = parentLinkTransformInv * jointTransform;
            }
            return jointTransform;
        }

        /// <summary>
        /// Flange gives the first flange's global matrix, and base gives the mechanism's global
        /// matrix. A joint gives the mechanism's global matrix times the mechanism-frame offset. No
        /// flanges falls through to identity.
        /// </summary>
        public Matrix4 GetMatrixInWorldCoordinates(Mechanism mechanism)
        {
            if (this == None || mechanism == null)
                return Matrix4.Identity;

            if (AttachToFlange)
            {
                var flanges = mechanism.GetFlanges();
                if (flanges.Length > 0)
                    return flanges[0].GlobalMatrix;
            }
            else if (AttachToBase)
            {
                return mechanism.Transform.GlobalMatrix;
            }
            else
            {
                Matrix4 offset = GetOffsetMatrixInMechanismCoords(mechanism);
                return mechanism.Transform.GlobalMatrix * offset;
            }
            return Matrix4.Identity;
        }
    }
}
