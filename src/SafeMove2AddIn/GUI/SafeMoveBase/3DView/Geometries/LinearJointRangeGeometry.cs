using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon.Aspects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    /// <summary>
    /// Safety geometry representing a linear joint range.
    /// </summary>
    /// <seealso cref="SingleGraphicBase" />
    internal class LinearJointRangeGeometry : SingleGraphicBase
    {
        /// <summary>
        /// The height of the geometry
        /// </summary>
        private static readonly double height;

        /// <summary>
        /// The width of the geometry
        /// </summary>
        private double width;

        /// <summary>
        /// The joint range color
        /// </summary>
        private Color color;

        /// <summary>
        /// The joint range indicator color
        /// </summary>
        private Color indicatorColor;

        /// <summary>
        /// The cooresponding view model
        /// </summary>
        private JointRangeViewModel jointRange;

        /// <summary>
        /// The y axis line, used for showing the direction of the joint
        /// </summary>
        private JointRangeAxisLine yAxisLine;

        /// <summary>
        /// The material
        /// </summary>
        private Material material;

        /// <summary>
        /// The joint limit of the joint range
        /// </summary>
        private JointLimitViewModel jointLimit;


        /// <summary>
        /// Starts as the zero vector and stays so until Initialize places the bar from the
        /// mechanism's bounding box.
        /// </summary>
        private Vector3 offset;

        /// <summary>
        /// Gets the previous joint attachment information.
        /// All geometries will move with the attached joints,
        /// so for joints that are not the base joint, we attach 
        /// the geometries to the next joint instead of the current.
        /// </summary>
        /// <param name="mechanism">The mechanism.</param>
        /// <param name="jointId">The joint identifier.</param>
        /// <returns>Attachment information for the joint range geometry</returns>
        private static JointAttachmentInfo GetPreviousJointAttachmentInfo(MechanismViewModel mechanism, int jointId)
        {
            int previousJointId;
            // A joint with no previous joint puts the geometry on the mechanism base instead.
            if (!mechanism.TryGetPreviousJointId(jointId, out previousJointId))
            {
                return JointAttachmentInfo.Base(mechanism);
            }
            else
            {
                return new JointAttachmentInfo(mechanism, previousJointId);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinearJointRangeGeometry" /> class.
        /// </summary>
        /// <param name="jointRange">The joint range.</param>
        /// <param name="color">The color.</param>
        /// <param name="indicatorColor">Color of the indicator.</param>
        public LinearJointRangeGeometry(JointRangeViewModel jointRange, Color color, Color indicatorColor)
            : base(jointRange.MechanicalUnitGroup, jointRange.AssociatedMechanism, jointRange, GetPreviousJointAttachmentInfo(jointRange.AssociatedMechanism, jointRange.JointId))
        {
            this.jointRange = jointRange;
            this.color = color;
            this.indicatorColor = indicatorColor;

            // First throws InvalidOperationException if the mechanism holding this joint has no
            // limit entry with the same joint ID.
            jointLimit = MechanicalUnitGroup.GetMechanism(jointRange.JointId).JointLimits.First(j => j.JointId == jointRange.JointId);

            offset = new Vector3();

            material = new Material(color);

            // Any property change on the view model redraws the whole bar; Dispose removes this
            // handler.
            jointRange.PropertyChanged += jointRange_PropertyChanged;

            DrawGraphic();
        }
        /// <summary>
        /// Releases all resources used by this class.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // Unsubscribing keeps the view model from holding this instance and redrawing it after
            // disposal.
            jointRange.PropertyChanged -= jointRange_PropertyChanged;
            // The axis line exists only once Initialize has run with a mechanism present, so it
            // can still be null here.
            if (yAxisLine != null)
            {
                yAxisLine.Dispose();
            }
        }

        /// <summary>
        /// Creates the temporary graphics.
        /// </summary>
        protected override void CreateTemporaryGraphics()
        {
            // A disabled range produces no new graphic.
            if (!jointRange.IsEnabled)
            {
                return;
            }

            // The axis line doubles as the initialized flag: Initialize returns early without a
            // mechanism, so it is retried on every draw until one exists.
            if (yAxisLine == null)
            {
                Initialize();
            }

            var faces = new List<MeshFace>();
            // With AllowInside the bar covers the allowed interval; otherwise two bars cover what
            // lies outside it, e.g. joint bounds -2..3 and range -1..1 give bars over -2..-1 and
            // 1..3.
            if (jointRange.AllowInside)
            {
                //Draw the bar within the limits
                faces.Add(CreateSideMesh(
                    new Vector3(jointRange.LowerLimit, offset.y, offset.z + height),
                    new Vector3(jointRange.UpperLimit, offset.y, offset.z + height),
                    new Vector3(jointRange.UpperLimit, offset.y + width, offset.z + height),
                    new Vector3(jointRange.LowerLimit, offset.y + width, offset.z + height),
                    material));
            }
            else
            {
                //Draw two bars on both sides of the range
                faces.Add(CreateSideMesh(
                    new Vector3(jointLimit.LowerBound, offset.y, offset.z + height),
                    new Vector3(jointRange.LowerLimit, offset.y, offset.z + height),
                    new Vector3(jointRange.LowerLimit, offset.y + width, offset.z + height),
                    new Vector3(jointLimit.LowerBound, offset.y + width, offset.z + height),
                    material));

                // Second outside bar, from the range's upper limit up to the joint's upper bound.
                faces.Add(CreateSideMesh(
                  new Vector3(jointRange.UpperLimit, offset.y, offset.z + height),
                  new Vector3(jointLimit.UpperBound, offset.y, offset.z + height),
                  new Vector3(jointLimit.UpperBound, offset.y + width, offset.z + height),
                  new Vector3(jointRange.UpperLimit, offset.y + width, offset.z + height),
                  material));
            }

            //Create the body and mesh part
            var body = new MeshBody(faces);
            // All faces share the same z, and x runs along the joint axis, so the mesh is drawn
            // with the identity matrix and its position comes only from the vertex coordinates.
            var mesh = new MeshPart(new[] { body });

            //Create the temporary graphic
            graphic = TemporaryGraphicsGenerator.DrawMesh(Matrix4.Identity, mesh);
        }

        /// <summary>
        /// Initializes the geometry. This is done once only when
        /// creating the geometry for the first time.
        /// </summary>
        private void Initialize()
        {
            // Without a mechanism nothing is set up and the axis line stays null.
            if (!HasMechanism)
            {
                return;
            }
            BoundingBox boundingBox = Mechanism.GetBoundingBox(false);
            boundingBox.Center();

            // Width is 70% of the mechanism's extent in y, e.g. y from -0.5 to 0.3 gives 0.8 and a
            // width of 0.56.
            double originalWidth = boundingBox.max.y - boundingBox.min.y;
            width = 0.7 * originalWidth;

            // The bar's near edge sits at the y midpoint of the box, -0.1 in the example above,
            // and it extends width in +y, lifted 0.2 in z.
            offset = new Vector3(0, boundingBox.max.y - originalWidth / 2.0, 0.2);

            //Create and attach the y-axis line
            yAxisLine = new JointRangeAxisLine(jointRange, new Vector3(0, 1, 0), width, indicatorColor);
            AttachGeometry(yAxisLine);

            //Find out where the y-axis line should be placed
            //Save the currents mechanism joint values
            #region Calculate translation
            Vector3 translation = new Vector3();
            // Transforms are computed with every joint at zero, so the current joint values are
            // saved first and put back in the finally block even if the calculation throws.
            double[] oldJointValues = Mechanism.GetJointValues();
            //Set all joints to zero
            Mechanism.SetJointValues(oldJointValues.Select(d => 0.0).ToArray(), false, false);
            try
            {
                //Calculate the position and orientation
                Matrix4 c1 = AttachedToJoint.GetJointTransform(Mechanism); //From component
                Matrix4 c2 = yAxisLine.AttachedToJoint.GetJointTransform(Mechanism); //To component
                // Offset is first taken from this geometry's joint frame into world coordinates.
                Vector3 p1 = c1.MultiplyPoint(offset); //From position
                Matrix4 t1 = c2;
                // Inverting c2 maps that world point into the axis line's joint frame; t1 is the
                // copy that gets inverted.
                t1.InvertRigid(); //Inverted from orientation
                translation = t1.MultiplyPoint(p1); //The resulting translation
            }
            finally
            {
                //Restore the mechanism joint values
                Mechanism.SetJointValues(oldJointValues, false, false);
            }
            #endregion

            // Set only after the joint values have been restored, from the zero-pose calculation.
            yAxisLine.Translation = translation;
        }

        /// <summary>
        /// Creates one of the mesh faces that make up the geometry.
        /// </summary>
        /// <param name="p1">The p1.</param>
        /// <param name="p2">The p2.</param>
        /// <param name="p3">The p3.</param>
        /// <param name="p4">The p4.</param>
        /// <param name="material">The material.</param>
        /// <returns>The resulting side mesh</returns>
        private MeshFace CreateSideMesh(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, Material material)
        {
            // Vertices go around the quad p1 to p4; the triangles 0-1-2 and 2-3-0 fill it and the
            // wire indices outline its edge.
            var side = new MeshFace();
            //Set the face material
            side.Material = material;
            //Set the face flag
            side.Flags |= MeshFlags.UsePerVertexNormals;
            //Add vertices
            side.Vertices.Add(p1);
            // Vertex order decides the side the normal points to.
            side.Vertices.Add(p2);
            side.Vertices.Add(p3);
            side.Vertices.Add(p4);
            //Add triangle indices
            side.TriangleIndices.AddRange(new List<int>() { 0, 1, 2, 2, 3, 0 });
            //Add indices for outlining
            side.WireIndices.AddRange(new List<int>() { 0, 1, 2, 3 });
            //Calculate the normal
            Vector3 v1 = side.Vertices[1] - side.Vertices[0];
            // Both edges start at p1, so their cross product is the face normal, not normalized:
            // for an inside bar from 0 to 2 with width 0.5 it is (0, 0, 1), pointing +z whenever
            // the upper limit exceeds the lower.
            Vector3 v2 = side.Vertices[2] - side.Vertices[0];
            Vector3 normal = v1.Cross(v2);
            //Add normals
            side.Normals.AddRange(new List<Vector3>() { normal, normal, normal, normal });
            // The face is flat, so all four vertices share one normal.
            return side;
        }

        /// <summary>
        /// Handles the PropertyChanged event of the jointRange view model instance.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void jointRange_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Redraws for every property, including ones that do not affect the shape.
            DrawGraphic();
        }
    }
}
