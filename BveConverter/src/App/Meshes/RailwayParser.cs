/*
 * Reads a mesh source and writes it out as a DirectX .x file. The constructor picks the route: an
 * input with an .x extension goes to XFileConverter, and any other file is read whole into memory
 * as a comma-separated command script. Convert then either copies the .x file with its textures,
 * or replays the script through StringToMesh into a MeshExporter and saves the result. Each script
 * line is one command. The command is matched case-insensitively on its first field, and up to
 * four later fields are read as floats with trailing ';' comments dropped.
 */
using System;

using System.Collections.Generic;

using System.IO;

using System.Windows.Forms;

using System.Drawing.Imaging;

using System.Globalization;




namespace App.Meshes
{
    class RailwayParser
    {
        /// <summary>
        /// Whole script text; it stays null for .x inputs because load is not called for them.
        /// </summary>
        string data;
        protected string ipath, ofilename, name;
        BveConverter.ILogger logger;
        /// <summary>
        /// Non-null only for .x inputs, and Convert checks it before touching data.
        /// </summary>
        XFileConverter xconv;

        public RailwayParser(string filename, BveConverter.ILogger logger)
        {
            this.logger = logger; ipath = filename;

            // Only the file name is kept, so "C:\r\bridge.csv" becomes "bridge.x", which is then
            // written into the folder given to Convert.
            ofilename = Path.ChangeExtension(Path.GetFileName(ipath), ".x");

            name = Path.GetFileName(ipath);

            // The comparison ignores case: ".x" and ".X" are treated as an existing mesh.
            // Anything else is read as a structure script.
            if (Path.GetExtension(filename).ToLower() == ".x")
            {
                xconv = new XFileConverter(ipath);
            }
            else load(filename);
        }

        protected void load(string filename)
        {
            using (StreamReader sr = new StreamReader(filename))
            {
                this.data = sr.ReadToEnd();
            }
        }

        public void Convert(ParseMode format,string folder)
        {
            logger.Log("-------------- converting : " + name);
   
            if (xconv != null)
            {
                xconv.ExportWithTextures(folder);
                logger.Log("-------------- completed. --------------");
                return;
            }
        
            // Parsing runs before the folder is created, so a parse exception leaves no new folder
            // behind.
            MeshExporter mesh = StringToMesh(new StringReader(data));

            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);

            // Indices form a triangle list, so the face count is the index count divided by three.
            logger.Log("vertices : " + mesh.GetVertexCount() +
                          "\r\nfaces (triangle list) : " + mesh.GetFaceIndexCount() / 3);
            logger.Log("generating .x file and .png textures...");
            
            mesh.SaveToXFile(ofilename,folder,format);
            logger.Log("-------------- completed. --------------");
        }

        protected MeshExporter StringToMesh(StringReader data)
        {
            
            MeshExporter mesh = new MeshExporter();

            logger.Log("analyzing structure file...");

            while (true)
            {
                // Keeps the Windows Forms message loop running while a long script is parsed.
                Application.DoEvents();
                string line = data.ReadLine();
                if (line == null) break;

                string[] args = line.Split(',');
                // Always four slots. A missing or unreadable field leaves 0, so "Translate, 1, 2"
                // gives v = {1, 2, 0, 0}.
                float[] v = new float[4];
                for (int i = 0; i < 4; i++)
                {
                    // Field 0 is the command name, so value i comes from field i + 1.
                    if (i + 1 >= args.Length) break;
                    try
                    {
                        v[i] = float.Parse(args[i + 1].Trim(), CultureInfo.InvariantCulture);
                    }
                    catch (FormatException)
                    {
                        // A field such as "3 ; note" fails the first parse and is parsed again
                        // from the text before ';'. Empty fields, fields starting with ';', and
                        // fields without ';' that still fail all leave 0.
                        string s = args[i + 1].Trim();
                        if (s != string.Empty && s[0] != ';')
                        {
                            for (int j = 0; j < s.Length; j++)
                            {
                                if (s[j] == ';')
                                {
                                    s = s.Remove(j);
                                    float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]);
                                    break;
                                }
                            }
                        }
                    }
                }

                // Strips a comment from the command field too, so "AddVertex;x" still matches.
                for (int j = 0; j < args[0].Length; j++)
                {
                    if (args[0][j] == ';')
                    {
                        args[0] = args[0].Remove(j);
                        break;
                    }
                }

                // Commands not listed here fall through without effect or message.
                switch (args[0].Trim().ToLower())
                {
                    case "createmeshbuilder":
                        mesh.AddMeshGroup();
                        break;
                    case "addvertex":
                        mesh.AddVertex(v[0], v[1], v[2]);
                        break;
                    case "addface":
                        MeshBuilder.AddPolygon(ref mesh, ReadFaceIndices(args, v));
                        break;
                    case "addface2":
                        MeshBuilder.AddDoubleSidedPolygon(ref mesh, ReadFaceIndices(args, v));
                        break;
                    case "setcolor":
                        // A fourth value of 0 is treated like a missing one and selects the
                        // three-component colour. Any other value is passed first, as alpha.
                        if (v[3] == 0f)
                            mesh.SetDiffuseColor(MeshBuilder.PackColor((int)v[0], (int)v[1], (int)v[2]));
                        else
                            mesh.SetDiffuseColor(MeshBuilder.PackColor((int)v[3], (int)v[0], (int)v[1], (int)v[2]));
                        break;
                    case "cube":
                        MeshBuilder.AddBox(ref mesh, v[0], v[1], v[2]);
                        break;
                    case "cylinder":
                        // The segment count is truncated toward zero, so 8.7 becomes 8.
                        MeshBuilder.AddCylinder(ref mesh, (int)v[0], v[1], v[2], v[3]);
                        break;
                    case "translate":
                        mesh.TranslateVertices(v[0], v[1], v[2]);
                        break;
                    case "rotate":
                        // Converts the angle from degrees to radians: 90 becomes about 1.5708.
                        MeshBuilder.Rotate(ref mesh, v[0], v[1], v[2], v[3] * (float)Math.PI / 180f);
                        break;
                    case "generatenormals":
                        mesh.ComputeNormals(false);
                        break;
                    case "loadtexture":
                        // The texture path, without a trailing ';' comment, is resolved against the
                        // script's directory. A missing file is skipped without any message.
                        string texture = Path.Combine(Path.GetDirectoryName(ipath), App.Utilities.PathHelper.SubstringBefore(args[1], ";").Trim());
                        if (File.Exists(texture)) mesh.SetTexture(texture);
                        break;
                    case "settexturecoordinates":
                        mesh.SetVertexTexCoords((short)v[0], v[1], v[2]);
                        break;
                    case "setdecaltransparentcolor":
                        mesh.SetColorKey(MeshBuilder.PackColor((int)v[0], (int)v[1], (int)v[2]));
                        break;
                }
            }
            // Closes the reader it was given, so the caller must not read from it afterwards.
            data.Close();
            return mesh;
        }

        /// <summary>
        /// The first three indices come from v, where comments are already stripped. Indices from
        /// the fifth field on must be integers with at most a trailing ';' comment, and reading
        /// stops at the first blank field.
        /// </summary>
        static int[] ReadFaceIndices(string[] args, float[] v)
        {
            List<int> indices = new List<int>();
            indices.Add((int)v[0]);
            indices.Add((int)v[1]);
            indices.Add((int)v[2]);
            // Fields 1 to 3 already went into v, so the loop starts at field 4. "AddFace,0,1,2,3"
            // gives {0, 1, 2, 3}. A value like "3.0" makes int.Parse throw, and the exception is
            // not caught here or in Convert.
            for (int n = 4; n < args.Length; n++)
            {
                string index = App.Utilities.PathHelper.SubstringBefore(args[n], ";").Trim();
                if (index == "") break;
                indices.Add(int.Parse(index));
            }
            return indices.ToArray();
        }
    }
}
