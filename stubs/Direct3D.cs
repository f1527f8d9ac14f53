// Stand-in for Managed DirectX's Direct3D types, which can't be had here: the material, texture,
// vertex format and .x file names that the converter uses.
using System;
using System.Drawing;

namespace Microsoft.DirectX.Direct3D
{
    public struct Material
    {
        public Color Ambient;
        public Color Diffuse;
        public Color Emissive;
        public Color Specular;
        public float SpecularSharpness;
    }

    /// <summary>
    /// A texture made in memory; nothing here makes one, the converter only passes it on.
    /// </summary>
    public class Texture
    {
    }

    [Flags]
    public enum VertexFormats
    {
        Position = 0x2,
        Normal = 0x10,
        Texture1 = 0x100,
    }

    public enum XFileFormat
    {
        Text,
        Binary,
    }

    /// <summary>
    /// The GUIDs of the standard .x templates.
    /// </summary>
    public static class XFileGuid
    {
        public static readonly Guid Mesh = new Guid("3D82AB44-62DA-11CF-AB39-0020AF71E433");
        public static readonly Guid MeshNormals = new Guid("F6F23F43-7686-11CF-8F52-0040333594A3");
        public static readonly Guid MeshTextureCoords = new Guid("F6F23F40-7686-11CF-8F52-0040333594A3");
        public static readonly Guid MeshVertexColors = new Guid("1630B821-7842-11CF-8F52-0040333594A3");
        public static readonly Guid MeshMaterialList = new Guid("F6F23F42-7686-11CF-8F52-0040333594A3");
        public static readonly Guid Material = new Guid("3D82AB4D-62DA-11CF-AB39-0020AF71E433");
        public static readonly Guid TextureFilename = new Guid("A42790E1-7810-11CF-8F52-0040333594A3");
    }
}
