// Stand-in for RobotStudio's SDK: mesh data for temporary graphics (MeshPart, MeshBody, MeshFace), Material, Texture.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations
{
    [Flags]
    public enum MeshFlags { GenerateNormals = 1, DoubleSided = 2, Lighting = 4, UsePerVertexNormals = 8 }

    public class MeshPart
    {
        public MeshPart(MeshBody[] bodies) { Bodies = bodies; }

        public MeshBody[] Bodies { get; }
    }

    public class MeshBody
    {
        public MeshBody(IEnumerable<MeshFace> faces) { Faces = faces.ToList(); }

        public List<MeshFace> Faces { get; }
    }

    public class MeshFace
    {
        public MeshFlags Flags { get; set; }
        public Material Material { get; set; }
        public List<Vector3> Vertices { get; } = new List<Vector3>();
        public List<Vector3> Normals { get; } = new List<Vector3>();
        public List<Vector2> TextureCoordinates { get; } = new List<Vector2>();
        public List<int> TriangleIndices { get; } = new List<int>();
        public List<int> WireIndices { get; } = new List<int>();
    }

    public enum BlendMode { Add, TextureBlendMappingWithAlpha, TransparentAlpha }

    public enum TextureType { Diffusion }

    public class Material
    {
        public Material(Color color) { Color = color; }

        public Material(Texture texture) { Texture = texture; }

        public Color Color { get; }
        public Texture Texture { get; }
        public BlendMode BlendMode { get; set; }
        public float TextureLuminosity { get; set; }
    }

    public class Texture
    {
        public Texture(Bitmap bitmap) : this(bitmap, TextureType.Diffusion) { }

        public Texture(Bitmap bitmap, TextureType type)
        {
            Bitmap = bitmap;
            Type = type;
        }

        public Bitmap Bitmap { get; }
        public TextureType Type { get; }
    }
}
