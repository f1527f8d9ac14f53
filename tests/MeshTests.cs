/*
 * Checks the structure converter and MeshExporter by reading the written .x files back through
 * XFileManager. WrittenMesh reads the first object's vertex and face arrays, then its
 * MeshMaterialList child and, when present, its MeshNormals child, each as counted arrays from the
 * data stream. Its static helpers give a material's colour and texture name. The conversion tests
 * run MyForm.ConvertStructures on csv scripts and .x files and check geometry, materials and the
 * PNG copy of each texture. The rule tests build meshes directly through MeshExporter and
 * MeshBuilder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using App.Meshes;
using BveConverter;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The blocks of a written .x file's first mesh, read back as numbers.
    /// </summary>
    internal sealed class WrittenMesh
    {
        /// <summary>
        /// Each vertex is an x, y, z triple.
        /// </summary>
        public readonly float[][] Vertices;
        /// <summary>
        /// Each face is the list of its vertex indices.
        /// </summary>
        public readonly int[][] Faces;
        /// <summary>
        /// One entry per face, giving its index into Materials.
        /// </summary>
        public readonly int[] FaceMaterials;
        public readonly List<XFileData> Materials;
        /// <summary>
        /// Normals and NormalFaces stay null when the mesh has no MeshNormals child.
        /// </summary>
        public readonly float[][] Normals;
        public readonly int[][] NormalFaces;

        public WrittenMesh(string path)
        {
            XFileManager manager = new XFileManager();
            // Only the first top-level object is read as the mesh.
            XFileData mesh = manager.FromFile(path).GetChild(0);
            BinaryReader reader = Reader(mesh);
            Vertices = Read(reader, r => new[] { r.ReadSingle(), r.ReadSingle(), r.ReadSingle() });
            // The mesh data holds a counted vertex list followed by a counted face list, each face
            // being a count and its indices; Read consumes both in order from one reader.
            Faces = Read(reader, r => Read(r, s => s.ReadInt32()));

            XFileData list = Child(mesh, XFileGuid.MeshMaterialList);
            reader = Reader(list);
            // Skips the material count, since the materials are read below as child objects.
            reader.ReadInt32();
            FaceMaterials = Read(reader, r => r.ReadInt32());
            Materials = Enumerable.Range(0, list.NumberChildren).Select(list.GetChild).ToList();

            XFileData normals = Child(mesh, XFileGuid.MeshNormals);
            if (normals == null)
                return;
            reader = Reader(normals);
            // Normals use the same layout as the mesh: counted vectors, then counted index lists
            // with one per face.
            Normals = Read(reader, r => new[] { r.ReadSingle(), r.ReadSingle(), r.ReadSingle() });
            NormalFaces = Read(reader, r => Read(r, s => s.ReadInt32()));
        }

        public static XFileData Child(XFileData data, Guid type)
        {
            // SingleOrDefault gives null when no child has the type and throws when more than one
            // does.
            return Enumerable.Range(0, data.NumberChildren).Select(data.GetChild).SingleOrDefault(child => child.Type == type);
        }

        public static BinaryReader Reader(XFileData data)
        {
            return new BinaryReader(data.Lock());
        }

        public static float[] FaceColour(XFileData material)
        {
            BinaryReader reader = Reader(material);
            // A material's data starts with its face colour as red, green, blue and alpha floats,
            // the only part read here.
            return new[] { reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle() };
        }

        public static string TextureName(XFileData material)
        {
            // The name comes back with trailing zero characters, which are trimmed before
            // comparing.
            return new StreamReader(Child(material, XFileGuid.TextureFilename).Lock()).ReadToEnd().TrimEnd('\0');
        }

        private static T[] Read<T>(BinaryReader reader, Func<BinaryReader, T> element)
        {
            // Every array in the data is preceded by its element count as a 32-bit integer.
            int count = reader.ReadInt32();
            T[] items = new T[count];
            for (int i = 0; i < count; i++)
                items[i] = element(reader);
            return items;
        }
    }

    public class StructureConversionTests
    {
        /// <summary>
        /// A 2 by 1 bitmap with a black then a red pixel, so a test can see which colour a
        /// conversion made transparent.
        /// </summary>
        private static void WriteTexture(string path)
        {
            using (Bitmap bitmap = new Bitmap(2, 1))
            {
                bitmap.SetPixel(0, 0, Color.Black);
                bitmap.SetPixel(1, 0, Color.Red);
                bitmap.Save(path, ImageFormat.Bmp);
            }
        }

        [Fact]
        public void TheWindowConvertsAStructureScriptToAMeshWithItsTexture()
        {
            using (TempFolder folder = new TempFolder())
            using (MyForm form = new MyForm())
            {
                WriteTexture(folder.File("wood.bmp"));
                // The first builder is a red quad textured with wood.bmp, with red as its
                // transparent colour. The second builder is a cube, a double-sided triangle on
                // three of its corners, and a quarter turn about y.
                File.WriteAllText(folder.File("shed.csv"),
                    "CreateMeshBuilder\n" +
                    "AddVertex, 0, 0, 0\nAddVertex, 1, 0, 0\nAddVertex, 1, 1, 0\nAddVertex, 0, 1, 0\n" +
                    "AddFace, 0, 1, 2, 3\n" +
                    "SetColor, 255, 0, 0\n" +
                    "LoadTexture, wood.bmp ;planks\n" +
                    "SetDecalTransparentColor, 255, 0, 0\n" +
                    "CreateMeshBuilder\n" +
                    "Cube, 1, 2, 3\n" +
                    "AddFace2, 0, 1, 2\n" +
                    "Rotate, 0, 1, 0, 90\n");
                string output = Path.Combine(folder.FullPath, "output");

                form.ConvertStructures(new[] { folder.File("shed.csv") }, output);

                WrittenMesh mesh = new WrittenMesh(Path.Combine(output, "shed.x"));
                // The 12 vertices are four from the quad and eight from the cube; AddFace2 reuses
                // cube corners 0, 1 and 2, which are indices 4, 5 and 6.
                Assert.Equal(12, mesh.Vertices.Length);
                // The cube's first corner (1, 2, -3) turned a quarter about the y axis.
                Assert.Equal(new[] { -3f, 2f, -1f }, mesh.Vertices[4].Select(x => (float)Math.Round(x, 4)));
                // The quad gives two triangles, the cube twelve, and AddFace2 one triangle in each
                // winding, so the last face is 6, 5, 4.
                Assert.Equal(2 + 12 + 2, mesh.Faces.Length);
                Assert.Equal(new[] { 0, 1, 2 }, mesh.Faces[0]);
                Assert.Equal(new[] { 4, 5, 6 }, mesh.Faces[2]);
                Assert.Equal(new[] { 6, 5, 4 }, mesh.Faces[15]);
                // The quad's two faces use material 0, and the cube's fourteen use material 1.
                Assert.Equal(new[] { 0, 0 }.Concat(Enumerable.Repeat(1, 14)), mesh.FaceMaterials);

                Assert.Equal(2, mesh.Materials.Count);
                // SetColor's 255, 0, 0 becomes 1, 0, 0 with full alpha, and the texture is
                // referred to by its PNG name.
                Assert.Equal(new[] { 1f, 0f, 0f, 1f }, WrittenMesh.FaceColour(mesh.Materials[0]));
                Assert.Equal("wood.png", WrittenMesh.TextureName(mesh.Materials[0]));
                Assert.Equal(0, mesh.Materials[1].NumberChildren);
                using (Bitmap png = new Bitmap(Path.Combine(output, "wood.png")))
                {
                    // The transparent colour, red, has alpha 0 in the PNG, while black stays
                    // opaque.
                    Assert.Equal(Color.Black.ToArgb(), png.GetPixel(0, 0).ToArgb());
                    Assert.Equal(0, png.GetPixel(1, 0).A);
                }

                // There is one normal face per face, each indexing into Normals; the quad lies in
                // the z = 0 plane and its normal points along +z.
                Assert.Equal(mesh.Faces.Length, mesh.NormalFaces.Length);
                Assert.All(mesh.NormalFaces.SelectMany(face => face), index => Assert.InRange(index, 0, mesh.Normals.Length - 1));
                Assert.Equal(new[] { 0f, 0f, 1f }, mesh.Normals[mesh.NormalFaces[0][0]]);
                Assert.Contains("-------------- completed. --------------", ListLogger.WindowLog(form));
            }
        }

        [Fact]
        public void AMeshFileIsCopiedWithItsTextureAsPng()
        {
            using (TempFolder folder = new TempFolder())
            using (MyForm form = new MyForm())
            {
                Directory.CreateDirectory(folder.File("tex"));
                WriteTexture(folder.File("tex/sign.bmp"));
                // A minimal text .x file with one triangle whose material points at tex/sign.bmp,
                // relative to the file.
                File.WriteAllText(folder.File("sign.X"),
                    "xof 0303txt 0032\n" +
                    "template Vector {\n <3D82AB5E-62DA-11cf-AB39-0020AF71E433>\n FLOAT x;\n FLOAT y;\n FLOAT z;\n}\n" +
                    "Header { 1; 0; 1; }\n" +
                    "Mesh sign {\n 3;\n 0.0;0.0;0.0;, 1.0;0.0;0.0;, 0.0;1.0;0.0;;\n 1;\n 3;0,1,2;;\n" +
                    " MeshMaterialList {\n  1; 1; 0;;\n" +
                    "  Material {\n   1.0;1.0;1.0;1.0;;\n   5.0;\n   0.0;0.0;0.0;;\n   0.0;0.0;0.0;;\n" +
                    "   TextureFilename { \"tex/sign.bmp\"; }\n  }\n }\n}\n");
                string output = Path.Combine(folder.FullPath, "output");

                form.ConvertStructures(new[] { folder.File("sign.X") }, output);

                // The output keeps the input's file name and its face, and the texture reference
                // changes to tex/sign.png in the same subfolder of the output.
                WrittenMesh mesh = new WrittenMesh(Path.Combine(output, "sign.X"));
                Assert.Equal(new[] { new[] { 0, 1, 2 } }, mesh.Faces);
                Assert.Equal("tex/sign.png", WrittenMesh.TextureName(mesh.Materials[0]));
                using (Bitmap png = new Bitmap(Path.Combine(output, "tex", "sign.png")))
                {
                    // In this conversion the black pixel becomes transparent, and red keeps its
                    // colour.
                    Assert.Equal(0, png.GetPixel(0, 0).A);
                    Assert.Equal(Color.Red.ToArgb(), png.GetPixel(1, 0).ToArgb());
                }
            }
        }

        [Fact]
        public void AFileThatCannotBeConvertedIsLoggedAndTheNextGoesOn()
        {
            using (TempFolder folder = new TempFolder())
            using (MyForm form = new MyForm())
            {
                // A file with a binary .x header; the logged error must mention text, and the csv
                // after it must still be converted.
                File.WriteAllText(folder.File("binary.x"), "xof 0303bin 0032\0\0\0");
                File.WriteAllText(folder.File("plate.csv"), "CreateMeshBuilder\nAddVertex, 0, 0, 0\nAddVertex, 1, 0, 0\nAddVertex, 0, 1, 0\nAddFace, 0, 1, 2\n");

                form.ConvertStructures(new[] { folder.File("binary.x"), folder.File("plate.csv") }, folder.FullPath);

                Assert.Contains("[ERROR] " + folder.File("binary.x") + ": ", ListLogger.WindowLog(form));
                Assert.Contains("text", ListLogger.WindowLog(form));
                Assert.True(File.Exists(folder.File("plate.x")));
            }
        }
    }

    public class MeshRuleTests
    {
        /// <summary>
        /// Saves as text into a temporary folder and reads the file back before the folder is
        /// removed.
        /// </summary>
        private static WrittenMesh Save(MeshExporter exporter)
        {
            using (TempFolder folder = new TempFolder())
            {
                exporter.SaveToXFile("mesh.x", folder.FullPath, ParseMode.tgText);
                return new WrittenMesh(folder.File("mesh.x"));
            }
        }

        /// <summary>
        /// Starts one mesh group with count vertices along the x axis.
        /// </summary>
        private static MeshExporter Vertices(int count)
        {
            MeshExporter exporter = new MeshExporter();
            exporter.AddMeshGroup();
            for (int i = 0; i < count; i++)
                exporter.AddVertex(i, 0, 0);
            return exporter;
        }

        [Fact]
        public void PolygonsAreSplitIntoFansAndLaterGroupsAreShifted()
        {
            // The first group's last vertex is used by no face.
            MeshExporter exporter = Vertices(6);
            exporter.AddFaceIndices(0, 1, 2, 3, 4);
            exporter.AddMeshGroup();
            exporter.AddVertex(0, 0, 0);
            exporter.AddVertex(0, 1, 0);
            exporter.AddVertex(1, 0, 0);
            exporter.AddDoubleSidedFace(0, 1, 2);

            WrittenMesh mesh = Save(exporter);

            // The five-sided face becomes a fan from vertex 0: (0,1,2), (0,2,3), (0,3,4). The
            // second group is shifted by all six vertices of the first group, the unused one
            // included, so 0, 1, 2 become 6, 7, 8. The double-sided face adds the reversed 8, 7,
            // 6.
            Assert.Equal(new[] { new[] { 0, 1, 2 }, new[] { 0, 2, 3 }, new[] { 0, 3, 4 }, new[] { 6, 7, 8 }, new[] { 8, 7, 6 } }, mesh.Faces);
        }

        [Fact]
        public void SavingAgainWritesTheSameMeshAndTexture()
        {
            using (TempFolder folder = new TempFolder())
            {
                using (Bitmap bitmap = new Bitmap(1, 1))
                    bitmap.Save(folder.File("wood.bmp"), ImageFormat.Bmp);
                MeshExporter exporter = Vertices(3);
                exporter.AddFaceIndices(0, 1, 2);
                exporter.SetTexture(folder.File("wood.bmp"));
                exporter.AddMeshGroup();
                exporter.AddVertex(0, 0, 0);
                exporter.AddVertex(0, 1, 0);
                exporter.AddVertex(1, 0, 0);
                exporter.AddFaceIndices(0, 1, 2);
                Directory.CreateDirectory(folder.File("first"));
                Directory.CreateDirectory(folder.File("second"));

                // Saving twice checks that the first save leaves the exporter as it was: the
                // second file still has faces shifted by three and its own PNG copy of the
                // texture.
                exporter.SaveToXFile("mesh.x", folder.File("first"), ParseMode.tgText);
                exporter.SaveToXFile("mesh.x", folder.File("second"), ParseMode.tgText);

                WrittenMesh mesh = new WrittenMesh(folder.File("second/mesh.x"));
                Assert.Equal(new[] { new[] { 0, 1, 2 }, new[] { 3, 4, 5 } }, mesh.Faces);
                Assert.True(File.Exists(folder.File("second/wood.png")));
            }
        }

        [Fact]
        public void BoxAndCylinderMakeTheirVerticesAndFaces()
        {
            MeshExporter box = Vertices(0);
            // Every coordinate of this box is 2 or -2; its 12 triangles give 36 indices.
            MeshBuilder.AddBox(ref box, 2, 0, 0);
            Assert.Equal(8, box.GetVertexCount());
            Assert.Equal(36, box.GetFaceIndexCount());
            Assert.All(Save(box).Vertices.SelectMany(v => v), x => Assert.Equal(2f, Math.Abs(x)));

            // Three sides become six: six side quads and two hexagonal caps, with smooth normals.
            MeshExporter cylinder = Vertices(0);
            MeshBuilder.AddCylinder(ref cylinder, 3, 1, 1, 2);
            Assert.Equal(12, cylinder.GetVertexCount());
            // The 12 vertices are six per end, and 3 * (12 + 4 + 4) indices are 12 side triangles
            // plus 4 triangles for each hexagonal cap.
            Assert.Equal(3 * (12 + 4 + 4), cylinder.GetFaceIndexCount());
            Assert.Equal(12, cylinder.GetNormalCount());

            // A cone has no top cap.
            MeshExporter cone = Vertices(0);
            MeshBuilder.AddCylinder(ref cone, 8, 0, 1, 2);
            // Eight sides give 16 side triangles, plus 6 triangles for the one remaining cap.
            Assert.Equal(3 * (16 + 6), cone.GetFaceIndexCount());
        }

        [Fact]
        public void ScriptCommentsAndFieldsAreReadLeniently()
        {
            using (TempFolder folder = new TempFolder())
            {
                // Text after a semicolon is dropped from its field only, missing or empty fields
                // read as 0, command names ignore case, and the unknown command is skipped.
                File.WriteAllText(folder.File("plate.csv"),
                    "; a plate\n" +
                    "CreateMeshBuilder;first\n" +
                    "AddVertex, 1.5, 2;comment\n" +
                    "AddVertex, 3, ;none, 4\n" +
                    "addvertex, 5, 6, 7\n" +
                    "AddVertex, 8, 9, 10\n" +
                    "AddFace, 0, 1, 2, 3;quad\n" +
                    "SetColor, 0, 255, 0, 0\n" +
                    "Unknown, 1, 2\n");

                // A decimal point is read as one where the culture writes a decimal comma.
                CultureInfo culture = CultureInfo.CurrentCulture;
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    // Convert writes plate.x next to the script, named after it.
                    new RailwayParser(folder.File("plate.csv"), new ListLogger()).Convert(ParseMode.tgText, folder.FullPath);
                }
                finally
                {
                    // Restored in finally, so a failing conversion does not leave later tests in
                    // the German culture.
                    CultureInfo.CurrentCulture = culture;
                }

                WrittenMesh mesh = new WrittenMesh(folder.File("plate.x"));
                // "1.5, 2;comment" gives a z of 0, and "3, ;none, 4" gives 3, 0, 4.
                Assert.Equal(new[] { new[] { 1.5f, 2f, 0f }, new[] { 3f, 0f, 4f }, new[] { 5f, 6f, 7f }, new[] { 8f, 9f, 10f } }, mesh.Vertices);
                // The quad is split into a fan of two triangles from vertex 0.
                Assert.Equal(new[] { new[] { 0, 1, 2 }, new[] { 0, 2, 3 } }, mesh.Faces);
                // SetColor's 0, 255, 0 gives pure green, and its fourth value 0 still leaves an
                // alpha of 1.
                Assert.Equal(new[] { 0f, 1f, 0f, 1f }, WrittenMesh.FaceColour(mesh.Materials[0]));
            }
        }
    }
}
