/*
 * Draws a flat pie-shaped disc in a revolute joint's XY plane, showing the joint range. It also
 * draws a label with the limits and a child line along X marking the zero angle. When AllowInside
 * is true, the disc is one sector from the lower to the upper limit. Otherwise it is two sectors,
 * running from each range limit out to the joint's mechanical bound. The disc is held at the
 * joint's zero-angle orientation by undoing the current joint value; this is updated on joint
 * value changes and when the attached component changes. PositionGraphics places the disc on the
 * joint axis at a height taken from the attached component's bounding box.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Internal;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    internal class RotatingJointRangeGeometry : SingleGraphicBase
    {
        /// <summary>
        /// Used as a divisor of 2π, so each triangle spans at most 2π/50 ≈ 0.1257 rad. A 1 rad
        /// sector therefore takes 8 triangles: 7 full ones and 1 clipped one.
        /// </summary>
        private readonly static int NumSegmentsPerRad = 50;

        private System.Drawing.Color discColor;
        private System.Drawing.Color angleArrowColor;
        private JointRangeViewModel jointRange;
        private JointLimitViewModel jointLimit;
        private double discRadius;
        private MeshPart discMesh;
        private Material discMaterial;
        private JointRangeAxisLine xAxisLine;
        private int mechanismJointId;

        public RotatingJointRangeGeometry(JointRangeViewModel jointRange, double discRadius, System.Drawing.Color discColor, System.Drawing.Color angleArrowColor)
            : base(jointRange.MechanicalUnitGroup, jointRange.AssociatedMechanism, jointRange, new JointAttachmentInfo(jointRange.AssociatedMechanism, jointRange.JointId))
        {
            this.jointRange = jointRange;
            this.discRadius = discRadius;
            this.discColor = discColor;
            this.angleArrowColor = angleArrowColor;
            // Holds the mechanical bounds used for the forbidden sectors. First throws if no limit
            // has this joint id.
            this.jointLimit = MechanicalUnitGroup.GetMechanism(jointRange.JointId).JointLimits.First(j => j.JointId == jointRange.JointId);
            this.discMaterial = new Material(discColor);
            this.Label = jointRange.JointId.ToString();
            jointRange.PropertyChanged += jointRange_PropertyChanged;
            xAxisLine = new JointRangeAxisLine(jointRange, new Vector3(1, 0, 0), discRadius, angleArrowColor);
            AttachGeometry(xAxisLine);
            // This index selects the joint in GetJointTransform and GetJointValues. It is set
            // before MechanismChanged subscribes, so joint value handlers always see it.
            mechanismJointId = AssociatedSafetyMechanism.GetMechanismJointId(jointRange.JointId);
            MechanismChanged();
            // Sets Label and LabelPosition before the first draw.
            BuildDiscMesh();
            DrawGraphic();
        }

        public override void Dispose()
        {
            base.Dispose();
            if (HasMechanism)
            {
                Mechanism.JointValuesChanged -= Mechanism_JointValuesChanged;
            }
            if (xAxisLine != null)
            {
                xAxisLine.Dispose();
            }
            jointRange.PropertyChanged -= jointRange_PropertyChanged;
        }

        protected override void MechanismChanged()
        {
            base.MechanismChanged();
            if (HasMechanism)
            {
                Mechanism.JointValuesChanged += Mechanism_JointValuesChanged;
            }
        }

        /// <summary>
        /// Order matters here. PositionGraphics sets the disc translation, and UpdateDiscRotation
        /// then reads and keeps that translation while replacing the rotation.
        /// </summary>
        protected override void AttachedToGraphicComponentChanged()
        {
            base.AttachedToGraphicComponentChanged();
            PositionGraphics();
            UpdateDiscRotation();
        }
        private void Mechanism_JointValuesChanged(object sender, EventArgs e)
        {
            UpdateDiscRotation();
        }



        protected override void CreateTemporaryGraphics()
        {
            if (!jointRange.IsEnabled)
            {
                return;
            }
            BuildDiscMesh();
            graphic = TemporaryGraphicsGenerator.DrawMesh(Matrix4.Identity, discMesh);
            CreateLabelGraphic();
        }

        private void jointRange_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DrawGraphic();
        }

        /// <summary>
        /// The translation is zeroed so the rotation turns about the joint origin, then restored.
        /// Rotating about the frame's own Z by −jointValue gives the frame as it would be at joint
        /// value 0. For example, at 0.5 rad the frame is turned back by 0.5 rad.
        /// </summary>
        private Matrix4 GetHomeJointTransform(int mechanismJointId)
        {
            Matrix4 jointTransform = Mechanism.GetJointTransform(mechanismJointId);
            Vector3 translation = jointTransform.Translation;
            jointTransform.Translation = new Vector3(0, 0, 0);
            double jointValue = Mechanism.GetJointValues()[mechanismJointId];
            jointTransform.Rotate(jointTransform.GetAxisVector(Axis.Z), -jointValue);
            jointTransform.Translation = translation;
            return jointTransform;
        }

        /// <summary>
        /// gInvT * homeJointTransform expresses the zero-angle joint frame in the attached
        /// component's coordinates. The disc therefore keeps the home orientation as the component
        /// turns. Only the rotation comes from this product; the translation is the one
        /// PositionGraphics set. Skipped until both a graphic and an attached component exist.
        /// </summary>
        private void UpdateDiscRotation()
        {
            // update rotation
            if (graphic == null || AttachedToGraphicComponent == null)
            {
                return;
            }
            Vector3 gTranslation = graphic.Matrix.Translation;
            Matrix4 homeJointTransform = GetHomeJointTransform(mechanismJointId);
            Matrix4 gInvT = AttachedToGraphicComponent.Transform.Matrix;
            gInvT.InvertRigid();
            Matrix4 matrixDiff = gInvT * homeJointTransform;
            matrixDiff.Translation = gTranslation;
            graphic.Matrix = matrixDiff;
        }

        /// <summary>
        /// The component's bounding-box size is rotated into the zero-angle joint frame. If its Z
        /// extent exceeds 1.5 times both its X and Y extents, the part counts as deep and the box
        /// centre is used; otherwise the box minimum corner is used. For example, (0.1, 0.1, 0.4)
        /// is deep because 0.4 &gt; 0.15. That point is taken into joint coordinates and kept only
        /// as its z, giving a point on the joint axis. The point is then taken back into the
        /// component's local frame for the disc translation.
        /// </summary>
        private void PositionGraphics()
        {
            // postion discs
            if (graphic != null && HasMechanism && Mechanism.MechanismType == MechanismType.RevoluteJoint)
            {
                if (AttachedToGraphicComponent == null)
                {
                    return;
                }
                Matrix4 homeJointTransform = GetHomeJointTransform(mechanismJointId);
                BoundingBox bounds = AttachedToGraphicComponent.GetBoundingBox(false);
                Vector3 size = bounds.max - bounds.min;
                size = AttachedToGraphicComponent.Transform.Matrix.MultiplyVector(size);

                var t = homeJointTransform;
                t.InvertRigid();
                Vector3 hsize = t.MultiplyVector(size);

                Vector3 p = new Vector3();
                double deepFactor = 1.5;
                if (hsize.z > deepFactor * hsize.x && hsize.z > deepFactor * hsize.y)
                { // deep
                    p = bounds.Center();
                }
                else
                { // flat
                    p = bounds.min;
                }

                p = AttachedToGraphicComponent.Transform.Matrix.MultiplyPoint(p);
                var pjhs = t.MultiplyPoint(p);
                Vector3 zjhs = new Vector3(0, 0, pjhs.z);
                var pzjhs = homeJointTransform.MultiplyPoint(zjhs);

                var T2 = AttachedToGraphicComponent.Transform.Matrix;
                T2.InvertRigid();
                Vector3 relz = T2.MultiplyPoint(pzjhs);

                Matrix4 matrix = (graphic.Matrix);
                matrix.Translation = relz;
                graphic.Matrix = matrix;

                // zjhs is in zero-angle joint coordinates with x = y = 0, so the X line starts on
                // the joint axis at the disc's height.
                xAxisLine.Translation = (zjhs);
            }

        }

        private void BuildDiscMesh()
        {
            // The label sits on the rim at the upper limit. For example, an upper limit of π/2
            // with radius 0.2 gives about (0, 0.2, 0).
            LabelPosition = new Vector3(Math.Cos(jointRange.UpperLimit) * discRadius, Math.Sin(jointRange.UpperLimit) * discRadius, 0);
            Label = string.Format("Joint {0}: [{1:0.00}, {2:0.00}]", jointRange.JointId, QuantityEx.Angle.ActiveMeasuringUnit.ConvertFromSIToDisplayString(jointRange.LowerLimit),
                QuantityEx.Angle.ActiveMeasuringUnit.ConvertFromSIToDisplayString(jointRange.UpperLimit));
            // When AllowInside is true, the allowed range is drawn. Otherwise the two outer pieces
            // up to the mechanical bounds are drawn.
            if (jointRange.AllowInside)
            {
                discMesh = new MeshPart(new MeshBody[] { BuildDiscMesh(jointRange.LowerLimit, jointRange.UpperLimit) });
            }
            else
            {
                List<MeshBody> meshBodies = new List<MeshBody>();
                meshBodies.Add(BuildDiscMesh(jointRange.UpperLimit, jointLimit.UpperBound));
                meshBodies.Add(BuildDiscMesh(jointLimit.LowerBound, jointRange.LowerLimit));
                discMesh = new MeshPart(meshBodies.ToArray());
            }

        }

        /// <summary>
        /// Builds a fan of triangles from the centre. r2 steps by arcPerSegment and is clamped to
        /// to. For example, from 0 to 0.3 gives steps at 0.1257, 0.2513, then 0.3 clamped from
        /// 0.377, which makes 3 triangles. If from ≥ to, the loop adds no triangles.
        /// </summary>
        private MeshBody BuildDiscMesh(double from, double to)
        {
            Vector3 tipPoint = new Vector3(0, 0, 0);
            List<MeshFace> faces = new List<MeshFace>();

            double arcPerSegment = 2.0 * Math.PI / NumSegmentsPerRad;
            {
                double r1 = from;
                double r2 = from;
                while (r2 < to)
                {
                    r2 += arcPerSegment;
                    if (r2 > to)
                    {
                        r2 = to;
                    }
                    var point1 = new Vector3(Math.Cos(r1) * discRadius, Math.Sin(r1) * discRadius, 0);
                    var point2 = new Vector3(Math.Cos(r2) * discRadius, Math.Sin(r2) * discRadius, 0);
                    faces.Add(CreateTriangleMeshFace(tipPoint, point1, point2));
                    r1 = r2;
                }
            }

            { // intermediate line
                // Both tip points are the origin, so this triangle has zero area and only its wire
                // edges show, as a radial line.
                Vector3 tipPoint2 = new Vector3(0, 0, 0);
                Vector3 tPoint = new Vector3(Math.Cos(from) * discRadius, Math.Sin(from) * discRadius, 0);
                faces.Add(CreateTriangleMeshFace(tipPoint, tipPoint2, tPoint));
            }
            { // intermediate line
                Vector3 tipPoint2 = new Vector3(0, 0, 0);
                Vector3 tPoint = new Vector3(Math.Cos(to) * discRadius, Math.Sin(to) * discRadius, 0);
                faces.Add(CreateTriangleMeshFace(tipPoint, tPoint, tipPoint2));
            }

            return new MeshBody(faces);
        }

        /// <summary>
        /// Vertices are stored as tip, p2, p1. For p1 = (1,0,0) and p2 = (0,1,0), the cross product
        /// gives the normal (0,0,−1). DoubleSided makes both faces render. The wire indices 0,1,2,0
        /// close the outline.
        /// </summary>
        private MeshFace CreateTriangleMeshFace(Vector3 tipPoint, Vector3 p1, Vector3 p2)
        {
            MeshFace face = new MeshFace();
            face.Material = discMaterial;
            face.Flags = face.Flags | MeshFlags.DoubleSided;
            face.Vertices.Add(tipPoint);
            face.Vertices.Add(p2);
            face.Vertices.Add(p1);
            face.TriangleIndices.AddRange(new List<int> { 0, 1, 2 });
            face.WireIndices.AddRange(new List<int> { 0, 1, 2, 0 });
            Vector3 v1 = face.Vertices[1] - face.Vertices[0];
            Vector3 v2 = face.Vertices[2] - face.Vertices[0];
            Vector3 normal = v1.Cross(v2);
            face.Normals.AddRange(new List<Vector3> { normal, normal, normal });
            return face;
        }
    }
}
