/*
 * Draws a safety zone in the 3D view: as a set of wireframe lines while the zone has no polygon,
 * or as a translucent extruded mesh with side walls once it has one. Square image decals, stored
 * per tag in a dictionary and flattened into one ordered list, are added as extra mesh faces in a
 * row along each wall, all shrunk by one common factor when a wall is too short or too low. The
 * constructor subscribes to zone, vertex and vertex-collection changes, and each handler redraws
 * through DrawGraphic. The graphics list is the shared state: CreateTemporaryGraphics fills it,
 * DeleteTemporaryGraphics deletes and empties it, and ContainsGraphic checks membership in it.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.Images;
using SafeMoveCommon;
using SafeMoveCommon.Events;
using SafeMoveCommon.Math;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    internal class ZoneGeometry : TrackedSafetyGeometryBase
    {
        /// <summary>
        /// Gap between neighbouring decals in a row, in the same units as Decal.DesiredSize; it is
        /// multiplied by the same scale as the decals, so the row keeps its proportions when
        /// shrunk.
        /// </summary>
        private static readonly double spaceBetweenDecals = 0.01;
        /// <summary>
        /// Static, so all zones share one decal per drive module; each is created by the first
        /// constructor that finds it null.
        /// </summary>
        private static Decal driveModule1Decal;
        private static Decal driveModule2Decal;
        private static Decal driveModule3Decal;
        private static Decal driveModule4Decal;

        Color color;
        MeshPart mesh;
        /// <summary>
        /// Flattened, duplicate-free view of decalsDict, ordered by DesiredPosition; this order
        /// sets the left-to-right order of decals along each wall.
        /// </summary>
        List<Decal> decals;
        /// <summary>
        /// Decals grouped by the tag they were added under; one decal may sit under several tags
        /// but appears once in decals.
        /// </summary>
        Dictionary<Guid, HashSet<Decal>> decalsDict;
        List<TemporaryGraphic> graphics;
        string labelFormat;

        /// <summary>
        /// Builds 3 lines per vertex (a vertical edge, a top edge and a bottom edge to the next
        /// vertex), so 4 vertices give 12 lines and no vertices give an empty list; vertices stay
        /// in task coordinates and pose is set as each graphic's matrix.
        /// </summary>
        public static IEnumerable<TemporaryGraphic> DrawZoneWireframe(ZoneViewModel zone,
            Color color, Matrix4 pose, int width,
            TemporaryGraphicsGenerator temporaryGraphicsGenerator)
        {
            var graphics = new List<TemporaryGraphic>();
            // The bottom ring is the top ring shifted down by Height, not placed at Bottom.
            var extrudeDir = new Vector3(0, 0, zone.Height);
            var verticesTop = zone.Vertices.Select(p => new Vector3(p.Vector2D.X, p.Vector2D.Y, zone.Top)).ToArray();
            var numberOfVertices = verticesTop.Length;
            for (int i = 0; i < numberOfVertices; i++)
            {
                //Sides
                var currentVertexTop = verticesTop[i];
                var currentVertexBottom = currentVertexTop - extrudeDir;
                // The modulo wraps the last vertex back to the first, which closes the outline.
                var nextVertexTop = verticesTop[(i + 1) % numberOfVertices];
                var nextVertexBottom = nextVertexTop - extrudeDir;
                TemporaryGraphic graphic;
                //Vertical lines
                graphic = temporaryGraphicsGenerator.DrawLine(currentVertexTop, currentVertexBottom, width, color);
                graphic.Matrix = pose;
                graphics.Add(graphic);

                //Top and bottom lines
                graphic = temporaryGraphicsGenerator.DrawLine(currentVertexTop, nextVertexTop, width, color);
                graphic.Matrix = pose;
                graphics.Add(graphic);
                graphic = temporaryGraphicsGenerator.DrawLine(currentVertexBottom, nextVertexBottom, width, color);
                graphic.Matrix = pose;
                graphics.Add(graphic);
            }
            return graphics;
        }

        public ZoneGeometry(ZoneViewModel zone, string labelFormat)
            : this(zone, labelFormat, DefaultColors.Zone)
        { }

        /// <summary>
        /// The decal fields and the graphics list must exist before AddDecal runs, because AddDecal
        /// rebuilds the list and calls DrawGraphic.
        /// </summary>
        public ZoneGeometry(ZoneViewModel zone, string labelFormat, Color color, DecalPosition decalPosition = DecalPosition.TopRight)
            : base(zone.MechanicalUnitGroup, zone.AssociatedMechanism, zone, JointAttachmentInfo.None, true)
        {
            Zone = zone;
            this.labelFormat = labelFormat;
            IsEditable = true;
            this.color = color;
            zone.PropertyChanged += zone_PropertyChanged;
            zone.VertexChanged += zone_VertexChanged;
            zone.Vertices.CollectionChanged += Vertices_CollectionChanged;
            graphics = new List<TemporaryGraphic>();
            decals = new List<Decal>();
            decalsDict = new Dictionary<Guid, HashSet<Decal>>();
            DecalPosition = decalPosition;

            if (driveModule1Decal == null)
                driveModule1Decal = new Decal(0.2, ImageHelper.LoadTransparentTexture("DriveModule1Decal.png"), 1);
            if (driveModule2Decal == null)
                driveModule2Decal = new Decal(0.2, ImageHelper.LoadTransparentTexture("DriveModule2Decal.png"), 1);
            if (driveModule3Decal == null)
                driveModule3Decal = new Decal(0.2, ImageHelper.LoadTransparentTexture("DriveModule3Decal.png"), 1);
            if (driveModule4Decal == null)
                driveModule4Decal = new Decal(0.2, ImageHelper.LoadTransparentTexture("DriveModule4Decal.png"), 1);

            // One fresh tag per instance, so the drive module decal can later be removed by its
            // own tag without touching decals added under other tags.
            var tag = Guid.NewGuid();

            // Only drive module ids 1 to 4 get a decal; any other id leaves the zone without one.
            switch (zone.MechanicalUnitGroup.DriveModuleId)
            {
                case 1:
                    AddDecal(tag, driveModule1Decal);
                    break;
                case 2:
                    AddDecal(tag, driveModule2Decal);
                    break;
                case 3:
                    AddDecal(tag, driveModule3Decal);
                    break;
                case 4:
                    AddDecal(tag, driveModule4Decal);
                    break;
                default:
                    break;
            }

            DrawGraphic();
            InitializeTracking();
        }

        /// <summary>
        /// Unsubscribes exactly the three handlers attached in the constructor; only the flat decal
        /// list is cleared, decalsDict keeps its entries.
        /// </summary>
        public override void Dispose()
        {
            Zone.PropertyChanged -= zone_PropertyChanged;
            Zone.VertexChanged -= zone_VertexChanged;
            Zone.Vertices.CollectionChanged -= Vertices_CollectionChanged;
            decals.Clear();
            base.Dispose();
        }

        /// <summary>
        /// Returns true only when the decal was not yet under this tag; a null decal or a repeat
        /// under the same tag returns false. The list is rebuilt and redrawn only if the decal was
        /// absent from every tag.
        /// </summary>
        public bool AddDecal(Guid tag, Decal decal)
        {
            if (decal == null)
                return false;
            if (!decalsDict.TryGetValue(tag, out HashSet<Decal> hashSet))
            {
                hashSet = new HashSet<Decal>();
                decalsDict.Add(tag, hashSet);
            }
            if (!hashSet.Contains(decal))
            {
                hashSet.Add(decal);
                if (!decals.Contains(decal))
                {
                    decals.Add(decal);
                    UpdateDecalsList();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Drops the tag once its set is empty; whenever the tag exists the list is rebuilt and
        /// redrawn, even if the decal was not in its set.
        /// </summary>
        public void RemoveDecal(Guid tag, Decal decal)
        {
            if (decal == null)
                return;
            if (decalsDict.TryGetValue(tag, out HashSet<Decal> hashSet))
            {
                hashSet.Remove(decal);
                if (hashSet.Count == 0)
                    decalsDict.Remove(tag);
                UpdateDecalsList();
            }
        }

        private void UpdateDecalsList()
        {
            // Distinct collapses a decal stored under several tags into one entry.
            var res = decalsDict.SelectMany(kvp => kvp.Value).Distinct();
            decals = res.OrderBy(d => d.DesiredPosition).ToList();
            DrawGraphic();
        }

        /// <summary>
        /// World-space centroid of the polygon at Top height, set only by RecalculateMesh and used
        /// as the label position for polygon zones.
        /// </summary>
        public Vector3 Centroid { get; private set; }
        public ZoneViewModel Zone { get; private set; }

        protected override IEnumerable<TemporaryGraphic> TemporaryGraphics
        {
            get { return graphics; }
        }

        public override bool ContainsGraphic(TemporaryGraphic graphic)
        {
            return graphics.Contains(graphic);
        }

        protected override void DeleteTemporaryGraphics()
        {
            foreach (var graphic in graphics)
            {
                graphic.Delete();
            }
            graphics.Clear();
        }

        /// <summary>
        /// Vertex number labels are added first, so in the wireframe branch the Pickable loop
        /// covers them as well.
        /// </summary>
        protected override void CreateTemporaryGraphics()
        {
            if (SafeMoveSelection.SelectedObject == Zone || IsLabelVisible)
            {
                DrawVertexLabels();
            }
            if (Zone.Polygon == null)
            {
                // Without vertices the method returns before setting Label, so the previous label
                // text stays.
                if (!Zone.Vertices.Any())
                    return;

                graphics.AddRange(DrawZoneWireframe(Zone, color, Mechanism.Task.Frame, 6, TemporaryGraphicsGenerator));
                foreach (var graphic in graphics)
                {
                    graphic.Pickable = IsEditable;
                }
                var position = Zone.Vertices.First().Vector2D;
                LabelPosition = new Vector3(position.X, position.Y, Zone.Top);
            }
            else
            {
                RecalculateMesh();
                if (mesh != null)
                {
                    var temporaryMesh = TemporaryGraphicsGenerator.DrawMesh(Mechanism.Task.Frame, mesh);
                    temporaryMesh.Pickable = IsEditable;
                    graphics.Add(temporaryMesh);
                }
                // Centroid keeps its last value if RecalculateMesh failed before setting it.
                LabelPosition = Centroid;
            }
            // labelFormat receives the zone id as argument {0}; any configuration error is added
            // on a second line.
            Label = string.Format(labelFormat, Zone.Id);
            if (!string.IsNullOrEmpty(Zone.ZoneConfigurationError))
            {
                Label += "\r\n" + Zone.ZoneConfigurationError;
            }
        }

        private void DrawVertexLabels()
        {
            if (!Zone.Vertices.Any())
                return;
            foreach (ZoneVertex vertex in Zone.Vertices)
            {
                // Text positions are mapped through the task frame here, whereas wireframe lines
                // keep task coordinates and get the frame as their matrix.
                var position = Mechanism.Task.Frame.MultiplyPoint(new Vector3(vertex.X, vertex.Y, Zone.Top));
                var graphic = TemporaryGraphicsGenerator.DrawText(position, vertex.VertexNumber.ToString());
                graphics.Add(graphic);
            }
        }

        /// <summary>
        /// mesh is cleared first and any exception is swallowed, so a polygon that cannot be
        /// triangulated or measured leaves mesh null and CreateTemporaryGraphics draws no mesh.
        /// </summary>
        private void RecalculateMesh()
        {
            mesh = null;
            try
            {
                // One translucent material shared by lids and walls; decals keep their own
                // material.
                var mat = new Material(this.color);
                mat.BlendMode = BlendMode.TransparentAlpha;
                var frame = Mechanism.Task.Frame;
                var polygon = Zone.Polygon;
                var numberOfPoints = polygon.Points.Count;
                var centroid = polygon.Centroid;
                Centroid = frame.MultiplyPoint(new Vector3(centroid.X, centroid.Y, Zone.Top));

                var meshFaces = new List<MeshFace>();
                var topFace = polygon.Triangulate(Zone.Top);
                var bottomFace = polygon.Triangulate(Zone.Bottom);

                topFace.Material = mat;
                bottomFace.Material = mat;

                meshFaces.Add(topFace);
                meshFaces.Add(bottomFace);
                var previousIndex = 0;
                // Runs i from 1 to n with nextIndex = i % n, so the edges are (0,1), (1,2), ...,
                // (n-1,0); with 3 points the last edge is (2,0).
                for (int i = 1; i < numberOfPoints + 1; i++)
                {
                    var nextIndex = i % numberOfPoints;
                    meshFaces.Add(CreateSideMesh(polygon.Points[previousIndex], polygon.Points[nextIndex], mat));
                    meshFaces.AddRange(DrawSideDecals(polygon.Points[previousIndex], polygon.Points[nextIndex]));

                    // A face with an odd count of wire indices gets -1 appended, which makes the
                    // count even, so each face is padded at most once although the check reruns on
                    // every pass.
                    var faces = meshFaces.Where(x => x.WireIndices.Count % 2 != 0);
                    foreach (var face in faces)
                    {
                        face.WireIndices.Add(-1);
                    }
                    previousIndex = nextIndex;
                }


                var body = new MeshBody(meshFaces);
                mesh = new MeshPart(new[] { body });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds one wall quad: top and bottom at p1, then bottom and top at p2, split into
        /// triangles 0-1-2 and 2-3-0.
        /// </summary>
        private MeshFace CreateSideMesh(Vector2D p1, Vector2D p2, Material material)
        {
            var ret = new MeshFace();
            ret.Material = material;
            ret.Flags |= MeshFlags.GenerateNormals;

            ret.Vertices.Add(new Vector3(p1.X, p1.Y, Zone.Top));
            ret.Vertices.Add(new Vector3(p1.X, p1.Y, Zone.Bottom));
            ret.Vertices.Add(new Vector3(p2.X, p2.Y, Zone.Bottom));
            ret.Vertices.Add(new Vector3(p2.X, p2.Y, Zone.Top));
            ret.TriangleIndices.AddRange(new List<int> { 0, 1, 2, 2, 3, 0 });
            ret.WireIndices.AddRange(new List<int> { 0, 1, 2, 3 });

            double wallLength = (p2 - p1).Length;
            double height = Zone.Height;
            // Texture coordinates grow 10 per unit of length, so a wall 2 long and 1 high spans
            // coordinates up to 20 and 10.
            double texture_mm_scale = 10.0;
            ret.TextureCoordinates.Add(new Vector2(0, 0));
            ret.TextureCoordinates.Add(new Vector2(wallLength * texture_mm_scale, 0));
            ret.TextureCoordinates.Add(new Vector2(wallLength * texture_mm_scale, height * texture_mm_scale));
            ret.TextureCoordinates.Add(new Vector2(0, height * texture_mm_scale));

            //Calculate triangle normals
            var a = (ret.Vertices[1] - ret.Vertices[0]);
            var b = (ret.Vertices[2] - ret.Vertices[0]);
            // The cross product of two wall edges is perpendicular to the wall; it is not
            // normalized, its length being wall length times height, and the face also sets
            // GenerateNormals.
            Vector3 normal = a.Cross(b);
            ret.Normals.AddRange(new List<Vector3> { normal, normal, normal, normal });
            return ret;
        }

        private IEnumerable<MeshFace> DrawSideDecals(Vector2D p1, Vector2D p2)
        {
            if (!decals.Any())
                return new MeshFace[] { };
            var res = new List<MeshFace>(decals.Count);
            //Calculate needed parameters
            double zoneTop = Math.Max(Zone.Top, Zone.Bottom);
            double zoneBottom = Math.Min(Zone.Top, Zone.Bottom);
            var prjNormal = new Vector3(0, 0, 1);
            var pointTopRight = new Vector3(p1.X, p1.Y, zoneTop);
            var pointTopLeft = new Vector3(p2.X, p2.Y, zoneTop);
            var pointBottomLeft = new Vector3(p2.X, p2.Y, zoneBottom);
            var pointBottomRight = new Vector3(p1.X, p1.Y, zoneBottom);
            // Halfway along the diagonal from top of p1 to bottom of p2, which is the centre of
            // the wall both along it and in height.
            var middleTop = pointTopRight + (pointBottomLeft - pointTopRight) / 2;
            var sideDir = pointTopLeft - pointTopRight;
            var wallLength = sideDir.Length();
            sideDir /= wallLength;
            var maxDecalSize = decals.Max(d => d.DesiredSize);
            var decalsCumulatedSize = decals.Sum(d => d.DesiredSize) + (decals.Count - 1) * spaceBetweenDecals;
            // One shared scale, at most 1, makes the tallest decal fit the height and the whole
            // row fit the wall. One decal of size 0.2 on a wall 0.1 long and 1 high gives min(1,
            // 5, 0.5) = 0.5, so it is drawn 0.1 wide.
            var scale = Math.Min(1,
                Math.Min(Zone.Height / maxDecalSize, wallLength / decalsCumulatedSize));
            var sideNormal = (pointBottomRight - pointTopRight).Cross(pointBottomLeft - pointTopRight);
            sideNormal.Normalize();
            // Shifting every decal 0.001 along the wall normal keeps it just off the wall surface
            // so the two do not flicker against each other.
            var sideNormalOffset = sideNormal * 0.001; //To prevent Z-fighting
            //Top position
            double decalSize = maxDecalSize * scale;
            Vector3 position;
            // position is the left edge of the first decal at the row's vertical centre. For
            // TopRight with a wall 1 long and one 0.2 decal at scale 1, it starts 0.2 before p2
            // and 0.1 below the top, so the decal covers 0.8 to 1.0 along the wall.
            switch (this.DecalPosition)
            {
                case DecalPosition.Center:
                    // Centre starts half the scaled row length before the wall centre, so the row
                    // is centred both ways.
                    position = middleTop - sideDir * (decalsCumulatedSize * scale / 2);
                    break;
                case DecalPosition.TopLeft:
                    position = pointTopRight - prjNormal * (decalSize / 2);
                    break;
                case DecalPosition.TopRight:
                    position = pointTopLeft - sideDir * (decalsCumulatedSize * scale) - prjNormal * (decalSize / 2);
                    break;
                case DecalPosition.BottomLeft:
                    position = pointBottomRight + prjNormal * (decalSize / 2);
                    break;
                case DecalPosition.BottomRight:
                    position = pointBottomLeft - sideDir * (decalsCumulatedSize * scale) + prjNormal * (decalSize / 2);
                    break;
                default:
                    // Any other position value starts the row at the origin.
                    position = new Vector3();
                    break;
            }

            // Each decal becomes a square of its own scaled size centred on the same horizontal
            // line; the next one starts after this width plus the scaled gap.
            foreach (var decal in decals)
            {
                var scaledDecalSize = decal.DesiredSize * scale;
                var halfSize = scaledDecalSize / 2;
                var scaledSideVec = sideDir * scaledDecalSize;
                var scaledPrjVec = prjNormal * halfSize;
                var topLeft = position + scaledPrjVec + sideNormalOffset;
                var bottomLeft = position - scaledPrjVec + sideNormalOffset;
                var bottomRight = position + scaledSideVec - scaledPrjVec + sideNormalOffset;
                var topRight = position + scaledSideVec + scaledPrjVec + sideNormalOffset;
                res.Add(DrawDecal(topLeft, bottomLeft, bottomRight, topRight, sideNormal, decal.Material));
                position += sideDir * (halfSize * 2 + spaceBetweenDecals * scale);
            }
            return res;
        }

        /// <summary>
        /// Lays the decal row flat on the lid at the given height along the polygon edge that
        /// allows the largest scale, using the same size and spacing rules as the walls.
        /// </summary>
        private IEnumerable<MeshFace> DrawLidDecals(double height)
        {
            if (!decals.Any())
                return new MeshFace[] { };
            var res = new List<MeshFace>(decals.Count);
            //Calculate needed parameters
            var maxDecalSize = decals.Max(d => d.DesiredSize);
            var decalsCumulatedSize = decals.Sum(d => d.DesiredSize) + (decals.Count - 1) * spaceBetweenDecals;

            double scale = 0;
            Vector2D hitpoint = new Vector2D();
            Vector2D vec = new Vector2D();
            Vector2D normal = new Vector2D();
            var polygon = Zone.Polygon;
            var numberOfPoints = polygon.Points.Count();
            for (int i = 0; i < numberOfPoints; i++)
            {
                var p1 = polygon.Points[i];
                var p2 = polygon.Points[(i + 1) % numberOfPoints];
                var line = new Line2D(p1, p2);
                // Shifts the edge line by the largest decal size against its counter-clockwise
                // normal before intersecting it with the polygon.
                line.Move(line.CounterClockwiseNormal * -maxDecalSize);
                var inters = polygon.Intersect(line, out bool onLine).ToArray();
                // Edges whose shifted line lies on the polygon outline or crosses it more than
                // twice are skipped.
                if (!onLine && inters.Length <= 2)
                {
                    var point = new Vector2D();
                    double len = 0;
                    // With no crossing the whole shifted line is used from its start; with one,
                    // the longer piece between an original endpoint and the crossing; with two,
                    // the piece between the crossings, starting at the one nearer p1.
                    if (inters.Length == 0)
                    {
                        len = line.Length;
                        point = line.Start;
                    }
                    else if (inters.Length == 1)
                    {
                        var l1 = (inters[0] - p1).Length;
                        var l2 = (p2 - inters[0]).Length;
                        if (l1 > l2)
                        {
                            len = l1;
                            point = p1;
                        }
                        else
                        {
                            len = l2;
                            point = inters[0];
                        }

                    }
                    else
                    {
                        len = (inters[1] - inters[0]).Length;
                        if ((inters[0] - p1).LengthSqrt > (inters[1] - p1).LengthSqrt)
                            point = inters[1];
                        else
                            point = inters[0];
                    }
                    var thisScale = Math.Min(1, Math.Min(height / maxDecalSize, len / decalsCumulatedSize));

                    // Keeps the edge giving the largest scale and stops early once a scale of 1 is
                    // reached, since no edge can do better.
                    if (thisScale > scale)
                    {
                        scale = thisScale;
                        hitpoint = point;
                        vec = line.Direction;
                        normal = line.CounterClockwiseNormal;
                    }

                    if (scale == 1)
                        break;
                }
            }
            // If no edge gave a usable scale, no lid decals are produced.
            if (scale > 0.0001)
            {
                Vector3 prjNormal = new Vector3(0, 0, 1);
                Vector3 lidNormalOffset = prjNormal * 0.001; //To prevent Z-fighting

                Vector3 sideDir = new Vector3(vec.X, vec.Y, 0);
                sideDir.Normalize();
                Vector3 position = new Vector3(hitpoint.X, hitpoint.Y, height);
                // Across the row the decal spans along the edge's normal in the lid plane instead
                // of the vertical axis used on walls.
                Vector3 sideNormal = new Vector3(normal.X, normal.Y, 0);

                foreach (var decal in decals)
                {
                    var scaledDecalSize = decal.DesiredSize * scale;
                    var halfSize = scaledDecalSize / 2;
                    var scaledSideVec = sideDir * scaledDecalSize;
                    var scaledPrjVec = sideNormal * halfSize;
                    var topLeft = position + scaledPrjVec + lidNormalOffset;
                    var bottomLeft = position - scaledPrjVec + lidNormalOffset;
                    var bottomRight = position + scaledSideVec - scaledPrjVec + lidNormalOffset;
                    var topRight = position + scaledSideVec + scaledPrjVec + lidNormalOffset;
                    res.Add(DrawDecal(topLeft, bottomLeft, bottomRight, topRight, prjNormal, decal.Material));
                    position += sideDir * (halfSize * 2 + spaceBetweenDecals * scale);
                }
            }
            return res;
        }

        /// <summary>
        /// Builds one textured quad from four corners in the order top-left, bottom-left,
        /// bottom-right, top-right; the whole image maps once onto it with coordinates 0 to 1.
        /// </summary>
        private MeshFace DrawDecal(Vector3 topLeft, Vector3 bottomLeft, Vector3 bottomRight, Vector3 topRight, Vector3 normal, Material material)
        {
            var res = new MeshFace()
            {
                Material = material
            };
            res.Flags |= MeshFlags.GenerateNormals;

            res.Vertices.Add(topLeft);
            res.Vertices.Add(bottomLeft);
            res.Vertices.Add(bottomRight);
            res.Vertices.Add(topRight);
            res.TriangleIndices.AddRange(new List<int> { 0, 1, 2, 2, 3, 0 });
            res.WireIndices.AddRange(new List<int> { 0, 1, 2, 3 });
            res.TextureCoordinates.Add(new Vector2(0, 0));
            res.TextureCoordinates.Add(new Vector2(0, 1));
            res.TextureCoordinates.Add(new Vector2(1, 1));
            res.TextureCoordinates.Add(new Vector2(1, 0));
            res.Normals.AddRange(new List<Vector3> { normal, normal, normal, normal });
            return res;
        }

        public DecalPosition DecalPosition { get; set; }

        private void Vertices_CollectionChanged(
            object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            DrawGraphic();
        }

        private void zone_VertexChanged(object sender, SetEventArgs<ZoneVertex> e)
        {
            DrawGraphic();
        }

        private void zone_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only height changes redraw here; vertex edits arrive through the two other handlers.
            if (e.PropertyName.Equals("Top") || e.PropertyName.Equals("Bottom"))
                DrawGraphic();
        }
    }
}
