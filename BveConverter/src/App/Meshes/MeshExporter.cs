using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace App.Meshes
{
    /// <summary>
    /// Keeps six per-group lists that AddMeshGroup grows together, so one group number addresses a
    /// group's vertices, faces, texture slot, material and normals. Face indices are local to their
    /// group; SaveToXFile shifts them only while it writes the file.
    /// </summary>
    public class MeshExporter
    {
        //Variables
        private List<List<MeshExporter.Vertex>> vertices; //Vertex Data
        private List<List<short>> faces; //Face Data
        private List<MaterialSlot> textures; //Texture Data
        private List<Material> materials; //Material Data
        private List<List<Vector3>> normals; //Vertex Normal Data
        private List<List<int>> normalIndices; //Smooth Group Data
        private int layer; //Layer

        public MeshExporter()
        {
            vertices = new List<List<MeshExporter.Vertex>>();
            faces = new List<List<short>>();
            textures = new List<MeshExporter.MaterialSlot>();
            materials = new List<Material>();
            normals = new List<List<Vector3>>();
            normalIndices = new List<List<int>>();
            // Every per-group method indexes with layer, so each throws
            // ArgumentOutOfRangeException until AddMeshGroup has been called.
            layer = -1; //Zero-based index
        }

        //Destructor: Is called when the class is removed from memory to handle cleanup
        ~MeshExporter()
        {

        }

        //Functions
        public void AddMeshGroup() //New subset
        {
            //Create new subset
            List<MeshExporter.Vertex> vertexGroup = new List<MeshExporter.Vertex>();
            List<short> faceGroup = new List<short>();
            Material material = new Material();
            MeshExporter.MaterialSlot slot;

            //Setup new subset
            vertices.Add(vertexGroup);
            faces.Add(faceGroup);

            //Setup default material
            material.Ambient = Color.FromArgb(255, 0, 0, 0);
            material.Diffuse = Color.FromArgb(255, 255, 255, 255);
            material.Emissive = Color.FromArgb(255, 0, 0, 0);
            material.Specular = Color.FromArgb(255, 0, 0, 0);
            materials.Add(material);

            //Setup default texture map
            slot.ColorKey = 0;
            slot.TextureFileName = "";
            slot.TextureObject = null;
            textures.Add(slot);

            //Create the normal structures
            List<Vector3> normalGroup = new List<Vector3>();
            normals.Add(normalGroup);
            List<int> normalIndexGroup = new List<int>();
            normalIndices.Add(normalIndexGroup);

            //Recalulate normals
            if ((((this.layer >= 0) 
                        && (this.normals[this.layer].Count == 0))))
            {
                // Runs before layer is incremented, so it fills flat normals for the group that
                // was current until this call.
                this.ComputeNormals(false);
            }

            //Increment layer
            this.layer++;
        }

        //New vertex
        public void AddVertex(float x, float y, float z)
        {
            MeshExporter.Vertex vertex;

            //Setup and add new vertex
            //with position data only.  All
            //other vertex data is zeroed.
            vertex.Position = new Vector3(x, y, z);
            vertex.Normal = new Vector3(0, 0, 0);
            vertex.TextureCoords = new Vector2(0, 0);

            //Add it to our current layer
            vertices[layer].Add(vertex);
        }

        //New face
        public void AddFaceIndices(params short[] indices) 
        {
            //For triangle strip faces
            //After every second triangle, we add the
            //first index and the current index again
            //This will create a degenerate face
            short first;

            // An empty call throws IndexOutOfRangeException here, before anything is stored.
            first = indices[0]; //Save

            // A polygon of four or more indices is split into a fan around the first index. After
            // each triangle, the first and current index are repeated to start the next one. For
            // a, b, c, d this stores a, b, c, a, c, d. n indices give n - 2 triangles and 3(n - 2)
            // entries.
            if (indices.Length >= 4) //Got to have 4 or more indices for any of this to matter
            {
                int triangleCount = 0;

                //Force winding to be consistent on all faces
                for (int i = 0; i < indices.Length; i++)
                {
                    //Add this face
                    faces[layer].Add(indices[i]);

                    if (triangleCount % 2 == 0) 
                    {
                        //Triangle count is even and greater than zero
                        if (triangleCount > 0)
                        {
                            if (i + 1 < indices.Length) //If there is another index after this
                            {
                                faces[layer].Add(first); //Add the first index
                                faces[layer].Add(indices[i]); //And the current index
                                triangleCount += 1;
                            }
                        }
                    }
                    triangleCount = triangleCount + 1;
                }
            }
            else
            {
                // Fewer than four indices are stored unchanged, so such a call must give exactly
                // three: ComputeNormals and the export read the list in threes.
                foreach (short index in indices)
                {
                    faces[layer].Add(index);
                }
            }
        }

        //Alternate version
        public void AddDoubleSidedFace(params short[] indices)
        {
            //Save
            AddFaceIndices(indices);

            // When an array is passed directly, the caller's array is reversed in place. The
            // reversed order flips the winding, so the second copy faces the other way: a, b, c, d
            // is stored again as d, c, b, d, b, a.
            Array.Reverse(indices);

            //Add the reversed face
            AddFaceIndices(indices);
        }

        //New texture data.... here we specify an already-created
        //texture (this can be generated in C#)
        public void SetTexture(Texture texture)
        {
            // A new slot clears ColorKey to 0, so call SetColorKey after SetTexture.
            MeshExporter.MaterialSlot slot = new MeshExporter.MaterialSlot();

            slot.TextureObject = texture;
            slot.TextureFileName = string.Empty;
            textures[layer] = slot;
        }

        //New texture filename
        public void SetTexture(string fileName)
        {
            // Also clears ColorKey and any Texture object. The file is read only when the model is
            // saved.
            MeshExporter.MaterialSlot slot = new MeshExporter.MaterialSlot();

            slot.TextureFileName = fileName;
            textures[layer] = slot;
        }

        //Mapping coordinates
        public void SetVertexTexCoords(short index, float u, float v)
        {
            MeshExporter.Vertex vertex;

            // The index is local to the current group. Vertex is a struct, so the changed copy has
            // to be written back.
            vertex = vertices[layer][index];
            vertex.TextureCoords.X = u;
            vertex.TextureCoords.Y = v;
            vertices[layer][index] = vertex;
        }

        //Set Ref
        public void SetColorKey(int colorKey)
        {
            MeshExporter.MaterialSlot slot;
            //Just so we can use this later
            //For transparency if the user wants
            slot = textures[layer];
            slot.ColorKey = colorKey;
            textures[layer] = slot;
        }

        //Material structures
        public void SetDiffuseColor(int argb)
        {
            Material material;

            material = materials[layer];
            // The int is ARGB with alpha in the top byte: -16776961 (0xFF0000FF) is opaque blue,
            // while 0x0000FF has alpha 0.
            material.Diffuse = Color.FromArgb(argb);
            materials[layer] = material;
        }

        //Translate verticies
        public void TranslateVertices(float x, float y, float z)
        {
            MeshExporter.Vertex[] vertexArray;
            Vector3[] positions;
            int i;
            Matrix matrix;
            Vector3[] transformed;
            int j;

            //Export to array for fast processing
            vertexArray = this.vertices[this.layer].ToArray();
            positions = new Vector3[vertexArray.Length];
            for (i = 0; i < vertexArray.Length; i++)
            {
                //Get position only
                positions[i] = vertexArray[i].Position;
            }

            //Create translation Matrix
            matrix = new Matrix();
            // TransformCoordinate divides by w, which stays 1 for a translation, so each position
            // gains (x, y, z): (1,2,3) moved by (0,0,5) becomes (1,2,8). Only the current group
            // moves, and normals are left as they are.
            matrix.Translate(x, y, z);

            //Transform original array
            transformed = Vector3.TransformCoordinate(positions, matrix);

            //Put original array back
            for (j = 0; j < vertexArray.Length; j++)
            {
                //Restore position only
                vertexArray[j].Position = transformed[j];
            }

            //Update verticies
            for (int k = 0; (k < this.vertices[this.layer].Count); k = (k + 1))
            {
                //Update them
                this.vertices[this.layer][k] = vertexArray[k];
            }
        }

        //Rotate verticies
        public void RotateVertices(float x, float y, float z, float angle)
        {
            MeshExporter.Vertex[] vertexArray;
            Vector3[] positions;
            int i;
            Matrix matrix;
            Vector3[] transformed;
            int j;

            //Export to array for fast processing
            vertexArray = this.vertices[this.layer].ToArray();
            positions = new Vector3[vertexArray.Length];
            for (i = 0; i < vertexArray.Length; i++)
            {
                //Get position only
                positions[i] = vertexArray[i].Position;
            }

            //Create rotation Matrix
            matrix = new Matrix();
            // The angle is in radians, e.g. Math.PI / 2 for a quarter turn, about an axis through
            // the origin. Normal fields and computed normals are not rotated, so rotate before
            // normals are computed.
            matrix.RotateAxis(new Vector3(x, y, z), angle);

            //Rotate original array
            transformed = Vector3.TransformCoordinate(positions, matrix);

            //Put original array back
            for (j = 0; j < vertexArray.Length; j++)
            {
                //Restore position only
                vertexArray[j].Position = transformed[j];
            }

            //Update verticies
            for (int k = 0; (k < this.vertices[this.layer].Count); k = (k + 1))
            {
                //Update them
                this.vertices[this.layer][k] = vertexArray[k];
            }
        }

        //Calculate normals
        public void ComputeNormals(bool MakeNormalsUseSmoothGroups)
        {
            Vector3 normal;
            int vertexIndex;
            MeshExporter.Vertex first;
            MeshExporter.Vertex second;
            MeshExporter.Vertex third;
            Vector3 edge1;
            Vector3 edge2;
            MeshExporter.Vertex smoothFirst;
            MeshExporter.Vertex smoothSecond;
            MeshExporter.Vertex smoothThird;
            Vector3 smoothEdge1;
            Vector3 smoothEdge2;
            Vector3 faceNormal;
            int faceIndex;

            // Normals are never recomputed once a group has them, so moving or rotating vertices
            // afterwards leaves them as they were.
            if (this.normals[this.layer].Count > 0) //Do not recalculate if the normals are computed already
            {
                return;
            }

            // Flat mode stores one normal per triangle, in triangle order. Smooth mode stores one
            // normal per vertex, in vertex order, plus normal indices.
            if (MakeNormalsUseSmoothGroups == false) //If not, calculate normal per-face
            {
                // The direction follows the winding. Corners (0,0,0), (1,0,0), (0,1,0) give edges
                // (1,0,0) and (-1,1,0), and the normal (0,0,1).
                for (int i = 0; (i < this.faces[this.layer].Count); i = (i + 3))
                {
                    //Get verticies for this face
                    first = this.vertices[this.layer][this.faces[this.layer][i]];
                    second = this.vertices[this.layer][this.faces[this.layer][(i + 1)]];
                    third = this.vertices[this.layer][this.faces[this.layer][(i + 2)]];

                    //Make vectors
                    edge1 = (second.Position - first.Position);
                    edge2 = (third.Position - second.Position);

                    //Calculate cross product, this is the normal for this face
                    normal = Vector3.Cross(edge1, edge2);

                    //Normalize it
                    normal.Normalize();
                    this.normals[this.layer].Add(normal);
                }
            }
            else //Otherwise calculate normal per Smooth Group
            {
                //Temporarily store per-vertex normals
                for (int i = 0; (i < this.faces[this.layer].Count); i = (i + 3))
                {
                    //Get verticies for this face
                    smoothFirst = this.vertices[this.layer][this.faces[this.layer][i]];
                    smoothSecond = this.vertices[this.layer][this.faces[this.layer][(i + 1)]];
                    smoothThird = this.vertices[this.layer][this.faces[this.layer][(i + 2)]];

                    //Make vectors
                    smoothEdge1 = (smoothSecond.Position - smoothFirst.Position);
                    smoothEdge2 = (smoothThird.Position - smoothSecond.Position);

                    //Calculate cross product, this is the normal for this face
                    faceNormal = Vector3.Cross(smoothEdge1, smoothEdge2);

                    //Normalize it
                    faceNormal.Normalize();

                    //Add the normals for the verticies in this face (unnormalized)
                    smoothFirst.Normal = (smoothFirst.Normal + faceNormal);
                    // Each vertex's Normal field collects the normals of the faces that use it and
                    // is renormalized after every face. Vertex is a struct, so the changed copies
                    // are written back into the list below.
                    smoothSecond.Normal = (smoothSecond.Normal + faceNormal);
                    smoothThird.Normal = (smoothThird.Normal + faceNormal);

                    //Normalize summed normals
                    smoothFirst.Normal.Normalize();
                    smoothSecond.Normal.Normalize();
                    smoothThird.Normal.Normalize();

                    //Reset
                    this.vertices[this.layer][this.faces[this.layer][i]] = smoothFirst;
                    this.vertices[this.layer][this.faces[this.layer][(i + 1)]] = smoothSecond;
                    this.vertices[this.layer][this.faces[this.layer][(i + 2)]] = smoothThird;
                }

                //Export normals to list
                for (vertexIndex = 0; (vertexIndex < this.vertices[this.layer].Count); vertexIndex = (vertexIndex + 1))
                {
                    //Add this vertex normal to list
                    this.normals[this.layer].Add(this.vertices[this.layer][vertexIndex].Normal);
                }

                //Export indices to list
                for (faceIndex = 0; (faceIndex < this.faces[this.layer].Count); faceIndex = (faceIndex + 1))
                {
                    // Stored one-based, with the one taken off again by the -1 starting offset in
                    // ExportMeshChildren. These are the group's own indices, taken before
                    // SaveToXFile shifts them; the export adds the normal count of the earlier
                    // groups.
                    this.normalIndices[this.layer].Add(this.faces[this.layer][faceIndex] + 1);
                }
            }
        }

        //Export X file
        public void SaveToXFile(string fileName, string folder, ParseMode mode)
        {
            int layerIndex;
            List<List<short>> localFaces;
            short offset;
            int j;
            int totalIndices;
            int totalVertices;
            int faceGroup;
            int vertexGroup;
            int current;
            int k;
            MeshExporter.Vertex[] allVertices;
            short[] allIndices;
            Material[] materialArray;
            Texture[] textureArray;
            int textureIndex;
            int slotIndex;
            MeshExporter.MaterialSlot slot;
            Bitmap bitmap;
            XFileManager manager;
            XFileFormat format;
            XFileSaveObject saveObject;
            XFileSaveData meshData;

            // With no group added, layer is -1 and this throws ArgumentOutOfRangeException. Only
            // the current group is given normals here.
            if (this.normals[this.layer].Count == 0)
            {
                //Calculate normals
                this.ComputeNormals(false);
            }

            //Offset all faces
            localFaces = this.faces.ConvertAll(group => new List<short>(group));
            offset = 0;
            for (layerIndex = 1; (layerIndex <= this.layer); layerIndex = (layerIndex + 1))
            {
                // Turns group-local face indices into mesh-wide ones, in place. Each group is
                // shifted by the vertex count of the groups before it, the order in which the
                // vertices are written out: groups of 4, 3 and 6 vertices start at 0, 4 and 7. A
                // copy of the group-local lists is put back once the file is written.

                //Increment
                offset = (short)((offset + this.vertices[layerIndex - 1].Count));
                // Indices are 16-bit, so a shifted value above 32767 wraps to a negative number
                // here.
                for (j = 0; (j < this.faces[layerIndex].Count); j = (j + 1))
                {
                    //Offset every value
                    this.faces[layerIndex][j] = (short)((this.faces[layerIndex][j] + offset));
                }
            }

            //Export all subsets to single mesh
            totalIndices = 0;
            totalVertices = 0;
            for (faceGroup = 0; (faceGroup < this.faces.Count); faceGroup = (faceGroup + 1))
            {
                totalIndices = (totalIndices + this.faces[faceGroup].Count); //Get # of total indices
            } //Done

            for (vertexGroup = 0; (vertexGroup < this.vertices.Count); vertexGroup = (vertexGroup + 1))
            {
                totalVertices = (totalVertices + this.vertices[vertexGroup].Count); //Get # of total verticies
            } //Done

            //Create vertex array
            allVertices = new MeshExporter.Vertex[totalVertices];
            current = 0; //Current vertex
            for (vertexGroup = 0; (vertexGroup < this.vertices.Count); vertexGroup = (vertexGroup + 1))
            {
                for (k = 0; (k < this.vertices[vertexGroup].Count); k = (k + 1))
                {
                    allVertices[current] = this.vertices[vertexGroup][k]; //Store vertex
                    current = (current + 1);
                }
            } //Done

            //Create index array
            allIndices = new short[totalIndices];
            current = 0; //Current index
            for (faceGroup = 0; (faceGroup < this.faces.Count); faceGroup = (faceGroup + 1))
            {
                for (k = 0; (k < this.faces[faceGroup].Count); k = (k + 1))
                {
                    allIndices[current] = this.faces[faceGroup][k];
                    current = (current + 1);
                }
            } //Done

            //Create material array
            materialArray = new Material[this.materials.Count];
            this.materials.CopyTo(materialArray); //Done

            //Create texture array
            textureArray = new Texture[this.textures.Count];
            for (textureIndex = 0; (textureIndex < this.textures.Count); textureIndex = (textureIndex + 1))
            {
                //Create texture array in memory
                if ((this.textures[textureIndex].TextureObject != null)) //Done
                {
                    textureArray[textureIndex] = this.textures[textureIndex].TextureObject;
                }
                else if ((this.textures[textureIndex].TextureFileName == "")) //This subset is non-textured
                {
                    textureArray[textureIndex] = null;
                }
            }
            for (slotIndex = 0; (slotIndex < this.textures.Count); slotIndex = (slotIndex + 1))
            {
                slot = this.textures[slotIndex];
                // Runs before the file is written. The image is saved into folder under the
                // source's base name, so "wood.bmp" becomes "wood.png".
                if ((slot.TextureFileName != string.Empty)) //Done
                {
                    // A 32-bit copy: without alpha, Mono's MakeTransparent paints the key white.
                    using (Image image = Image.FromFile(slot.TextureFileName))
                        bitmap = new Bitmap(image);
                    // Color.FromArgb(int).ToArgb() returns the same value, so transparency is
                    // skipped only when ColorKey is 0.
                    if ((Color.FromArgb(slot.ColorKey).ToArgb() != 0))
                    {
                        //Make bitmap transparent at this key color
                        bitmap.MakeTransparent(Color.FromArgb(slot.ColorKey));
                    }

                    //Export texture
                    // ExportMeshChildren writes only the PNG's file name. A later save loads it
                    // from folder.
                    slot.TextureFileName = Path.Combine(folder, (Path.GetFileNameWithoutExtension(slot.TextureFileName) + ".png"));  //Update texture
                    bitmap.Save(slot.TextureFileName, ImageFormat.Png);
                    bitmap.Dispose();
                    this.textures[slotIndex] = slot;
                }
            }

            //Initialize objects
            manager = new XFileManager();
            // Registers the standard templates so the Mesh, MeshMaterialList, Material,
            // TextureFilename, MeshTextureCoords and MeshNormals objects written below are known.
            manager.RegisterDefaultTemplates();

            switch (mode)
            {
                case ParseMode.tgText:
                    format = XFileFormat.Text;
                    break;
                case ParseMode.tgBinary:
                    format = XFileFormat.Binary;
                    break;
                default:
                    format = XFileFormat.Text; //Defaults to text
                    break;
            } //Done

            saveObject = manager.CreateSaveObject(Path.Combine(folder, fileName), format); //Done

            //Export mesh block
            meshData = this.ExportMeshBlock(ref saveObject);
            // The mesh block is created first because the other blocks are added as its children.
            this.ExportMeshChildren(ref meshData); //Done

            // The group-local indices come back, so a later save or normal calculation reads them.
            this.faces = localFaces;

            //Save
            saveObject.Save(); //Saves to the target folder

            //Cleanup
            saveObject.Dispose();
            manager.Dispose();

        }

        //Private methods
        private void ExportMeshChildren(ref XFileSaveData meshData)
        {
            XFileSaveData materialList;
            MemoryStream materialListStream = new MemoryStream();
            BinaryWriter materialListWriter = new BinaryWriter(materialListStream);

            //Create Material List
            materialListWriter.Write(this.materials.Count); //Total number of materials contained within this list
            // MeshMaterialList layout: material count, face count, then one material index per
            // triangle. The group number serves as the material index, which holds because
            // AddMeshGroup adds exactly one material per group.
            materialListWriter.Write((this.GetFaceIndexCount() 
                        / 3)); //Total number of faces
            for (int group = 0; (group < this.faces.Count); group = (group + 1))
            {
                for (int face = 0; (face < this.faces[group].Count); face = (face + 3))
                {
                    materialListWriter.Write(group); //Material index of this face
                }
            }

            //Write this data 
            materialList = meshData.AddDataObject(XFileGuid.MeshMaterialList, string.Empty, Guid.Empty, materialListStream.ToArray());
            int materialIndex = 0;
            foreach (Material material in this.materials)
            {
                //Create Material block
                MemoryStream materialStream = new MemoryStream();
                BinaryWriter materialWriter = new BinaryWriter(materialStream);
                // Material layout: face colour RGBA, power, specular RGB and emissive RGB, each as
                // a float in 0..1. A byte of 255 gives 1.0 and 128 gives about 0.502. Ambient has
                // no field in this layout and is not written.
                materialWriter.Write((material.Diffuse.R / 255.0f)); //Red (as float)
                materialWriter.Write((material.Diffuse.G / 255.0f)); //Green
                materialWriter.Write((material.Diffuse.B / 255.0f)); //Blue
                materialWriter.Write((material.Diffuse.A / 255.0f)); //Alpha

                materialWriter.Write(material.SpecularSharpness); //Specular weight (float)
                materialWriter.Write((material.Specular.R / 255.0f)); //Specular Red (as float)
                materialWriter.Write((material.Specular.G / 255.0f)); //Specular Green
                materialWriter.Write((material.Specular.B / 255.0f)); //Specular Blue
                materialWriter.Write((material.Emissive.R / 255.0f)); //Emissive Red (as float)
                materialWriter.Write((material.Emissive.G / 255.0f)); //Emissive Green
                materialWriter.Write((material.Emissive.B / 255.0f)); //Emissive Blue
                XFileSaveData materialData = materialList.AddDataObject(XFileGuid.Material, string.Empty, Guid.Empty, materialStream.ToArray());

                // Slots set from a Texture object have an empty name and get no TextureFilename
                // child. textures and materials grow together in AddMeshGroup, so materialIndex
                // addresses both.
                if ((this.textures[materialIndex].TextureFileName != string.Empty))
                {
                    MemoryStream textureStream = new MemoryStream();
                    BinaryWriter textureWriter = new BinaryWriter(textureStream);
                    // Only the file name part is written, ended by a NUL character. Encoding.ASCII
                    // turns any non-ASCII character into '?'.
                    textureWriter.Write(Encoding.ASCII.GetBytes((Path.GetFileName(this.textures[materialIndex].TextureFileName) + Char.MinValue))); //Texture filename
                    materialData.AddDataObject(XFileGuid.TextureFilename, string.Empty, Guid.Empty, textureStream.ToArray());
                }
                materialIndex = (materialIndex + 1);
            }

            //Vertex color block
            MemoryStream colorStream = new MemoryStream();
            BinaryWriter colorWriter = new BinaryWriter(colorStream);
            colorWriter.Write(this.GetVertexCount());

            //Write each vertex's color
            int vertexIndex = 0;
            for (int group = 0; group < this.vertices.Count; group++)
            {
                for (int vertex = 0; vertex < this.vertices[group].Count; vertex++)
                {
                    colorWriter.Write(vertexIndex);
                    colorWriter.Write((this.materials[group].Diffuse.R / 255.0f));
                    colorWriter.Write((this.materials[group].Diffuse.G / 255.0f));
                    colorWriter.Write((this.materials[group].Diffuse.B / 255.0f));
                    colorWriter.Write((this.materials[group].Diffuse.A / 255.0f));
                    vertexIndex++;
                }
            }

            MemoryStream coordsStream = new MemoryStream();
            BinaryWriter coordsWriter = new BinaryWriter(coordsStream);

            // One coordinate pair per vertex, in the same group-then-vertex order as the positions
            // in the mesh block.
            coordsWriter.Write(this.GetVertexCount());
            foreach (List<MeshExporter.Vertex> subset in this.vertices)
            {
                foreach (MeshExporter.Vertex vertex in subset)
                {
                    coordsWriter.Write(vertex.TextureCoords.X);
                    coordsWriter.Write(vertex.TextureCoords.Y);
                }
            }

            meshData.AddDataObject(XFileGuid.MeshTextureCoords, string.Empty, Guid.Empty, coordsStream.ToArray());

            //If we have a normals block, write it here
            MemoryStream normalsStream = new MemoryStream();
            // MeshNormals layout: normal count, normals, face count, then for each triangle the
            // value 3 and three normal indices. The face count must equal the mesh block's.
            BinaryWriter normalsWriter = new BinaryWriter(normalsStream);

            //Write normals block
            normalsWriter.Write(this.GetNormalCount()); //Total number of normals

            //Create normals array
            foreach (List<Vector3> subset in this.normals)
            {
                foreach (Vector3 normal in subset)
                {
                    normalsWriter.Write(normal.X);
                    normalsWriter.Write(normal.Y);
                    normalsWriter.Write(normal.Z);
                }
            }

            normalsWriter.Write(this.GetFaceIndexCount()/3);

            //Create face array
            int normalOffset = -1;
            // Starts at -1 so both kinds of group work. Flat groups advance it once per triangle
            // before writing it. Smooth groups hold one-based indices, and the -1 brings them back
            // to zero-based. After each group it has advanced by that group's normal count, so
            // later groups point past the earlier normals.
            for (int i = 0; i < this.faces.Count; i++)
            {
                if (normalIndices[i].Count == 0)
                {
                    for (int j = 0; j < this.faces[i].Count; j++)
                    {
                        if (normalIndices[i].Count == 0)
                        {
                            // In a flat group, all three corners of a triangle use that triangle's
                            // single normal, which sits at the triangle's own position in the
                            // normals list.
                            if (j % 3 == 0)
                            {
                                normalsWriter.Write(3);
                                normalOffset++;
                            }
                            normalsWriter.Write(normalOffset);
                        }
                    }
                }
                else
                {
                    for (int k = 0; (k < this.normalIndices[i].Count); k = (k + 1))
                    {
                        if ((k % 3) == 0)
                        {
                            //Export faces in 3s
                            normalsWriter.Write(3);
                        }
                        //Write faces
                        normalsWriter.Write((this.normalIndices[i][k] + normalOffset));
                    }
                    normalOffset = (normalOffset + this.normals[i].Count); //Export index array
                }
            } //Done

            meshData.AddDataObject(XFileGuid.MeshNormals, string.Empty, Guid.Empty, normalsStream.ToArray());
        }

        private XFileSaveData ExportMeshBlock(ref XFileSaveObject saveObject)
        {
            //Mesh export block
            MemoryStream meshStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(meshStream);

            // Mesh layout: vertex count, three floats per position, face count, then for each
            // triangle the value 3 and three indices. BinaryWriter writes each value as 4
            // little-endian bytes.
            writer.Write(this.GetVertexCount()); //Let's export verticies first
            foreach (List<MeshExporter.Vertex> subset in this.vertices)
            {
                foreach (MeshExporter.Vertex vertex in subset)
                {
                    //Create vertex array
                    writer.Write(vertex.Position.X);
                    writer.Write(vertex.Position.Y);
                    writer.Write(vertex.Position.Z);
                }
            }

            // Integer division: each group's index count must be a multiple of 3, or this count
            // disagrees with the faces written below.
            writer.Write(this.GetFaceIndexCount() 
                        / 3); //Start off with total number of faces

            foreach (List<short> subset in this.faces)
            {
                for (int i = 0; (i < subset.Count); i = (i + 1))
                {
                    if ((i % 3) == 0)
                    {
                        //Create new line
                        writer.Write(3);
                    }
                    // Widened to the 4-byte index size of the face layout. A wrapped negative
                    // short stays negative.
                    writer.Write(((int)(subset[i]))); //Export faces
                }
            }

            XFileSaveData meshData = saveObject.AddDataObject(XFileGuid.Mesh, string.Empty, Guid.Empty, meshStream.ToArray());
            return meshData; //Here we return the save data object for the mesh
        }

        public int GetVertexCount()
        {
            int total;

            total = 0;
            foreach (List<MeshExporter.Vertex> subset in this.vertices)
            {
                //Get the total count of verticies
                total = (total + subset.Count);
            }
            return total;
        }

        //Public methods
        public int GetFaceIndexCount()
        {
            int total;

            //Get the total face count
            total = 0;
            foreach (List<short> subset in this.faces)
            {
                total = (total + subset.Count);
            }
            return total;
        }

        public int GetNormalIndexCount()
        {
            int total;

            //Get the total normal index count
            total = 0;
            foreach (List<int> subset in this.normalIndices)
            {
                total = (total + subset.Count);
            }
            return total;
        }

        public int GetNormalCount()
        {
            int total;
            int index;

            //Get the total normal count
            total = 0;
            for (index = 0; (index < this.normals.Count); index = (index + 1))
            {
                total = (total + this.normals[index].Count);
            }
            return total;
        }

        #region "Structures"
        //Vertex stuff
        public struct Vertex
        {
            public Vector3 Position; //Position
            public Vector3 Normal; //Normal
            public Vector2 TextureCoords; //Texture coordinates
            /// <summary>
            /// The flags list the fields in declaration order: position, normal, one 2D texture
            /// coordinate.
            /// </summary>
            public static readonly VertexFormats VertexLayout = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1;
        }

        //Texture structures
        private struct MaterialSlot
        {
            public Texture TextureObject; //Texture description
            public String TextureFileName; //Texture to load
            /// <summary>
            /// ARGB value; 0 means no transparent colour is applied at save time.
            /// </summary>
            public int ColorKey; //Transparency
        }
        #endregion
    }
}
