/*
 * Defines the base for geometries that enclose a part of a mechanical unit group and are attached
 * to one of its joints. The constructor resolves which mechanism owns that joint and passes it to
 * the tree-node base, and it keeps the attachment info for later queries. Subclasses supply the
 * actual geometry.
 */
namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    using SafeMoveCommon.Collections;
    using SafeMoveCommon.Geometries;
    using SafeMoveCommon.UndoRedo;
    using System.Collections.Specialized;

    internal abstract class EnclosingGeometryViewModel : MechanicalUnitGroupPartGeometryWpfTreeNode, IGeometryViewModel, IIsAttachedToJoint
    {
        /// <summary>
        /// Set only once, by the constructor. Its value also decided which mechanism the base node
        /// was bound to.
        /// </summary>
        public JointAttachmentInfo AttachedToJoint { get; private set; }

        /// <summary>
        /// Settable from outside so the collection that holds this geometry can be recorded on it.
        /// </summary>
        public INotifyCollectionChanged ContainingCollection { get; set; }

        /// <summary>
        /// The owning mechanism is looked up from the joint attachment before the base constructor
        /// runs, so the node is tied to the mechanism that carries that joint.
        /// </summary>
        public EnclosingGeometryViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, JointAttachmentInfo attachedToJoint)
            : base(undoRedoParent, mechanicalUnitGroup, mechanicalUnitGroup.GetMechanism(attachedToJoint))
        {
            this.AttachedToJoint = attachedToJoint;
        }

        public abstract IGeometry Geometry
        {
            get;
        }
    }
}
