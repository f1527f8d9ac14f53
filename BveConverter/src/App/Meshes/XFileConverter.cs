/*
 * Rewrites a DirectX .x mesh as a text .x file and converts its textures to PNG.
 * ExportWithTextures loads the input through XFileManager and uses GetConstituents to find data
 * objects by template GUID. XFileAdd copies each chosen object's raw bytes under a new parent,
 * rebuilding the chain mesh, material list, material, texture filename. For each texture, the
 * image is loaded from the input's directory, black is made transparent, and the result is saved
 * as PNG inside the output folder. The filename data is rewritten to name the PNG before it is
 * copied.
 */
using System;

using System.IO;

using System.Collections.Generic;


using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;

namespace App.Meshes
{
    class XFileConverter
    {
        string filename;
        /// <summary>
        /// Texture names read from the file are resolved against this directory.
        /// </summary>
        string directory;
        string name;
        public XFileConverter(string filename)
        {
            this.filename = filename;
            name = Path.GetFileName(filename);
            directory = Path.GetDirectoryName(filename);
        }

        /// <summary>
        /// Copies only the first top-level mesh, with its texture coordinates, normals, vertex
        /// colours and material list, into a text .x file in folder. Texture images are rewritten as
        /// PNG. The input must contain at least one mesh.
        /// </summary>
        public void ExportWithTextures(string folder)
        {
            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);


            XFileManager manager = new XFileManager();
            // The output keeps the input's file name and is written in text format.
            XFileSaveObject saveObject
                = manager.CreateSaveObject(Path.Combine(folder, name), XFileFormat.Text);
            // Default templates are registered before the file is read, and the file's own
            // templates right after, so both kinds of object can be recognised and saved.
            manager.RegisterDefaultTemplates();
            try
            {
                XFile file = manager.FromFile(filename);
                manager.RegisterXFileTemplates(file);

                XFileData[] meshes = GetConstituents(file, XFileGuid.Mesh);
                XFileSaveData meshData = null;
                if (meshes.Length > 0) meshData = XFileAdd(ref saveObject, meshes[0]);

                // From each of these child types only the first one is copied.
                XFileData[] children = GetConstituents(meshes[0], XFileGuid.MeshTextureCoords);
                if (children.Length > 0) XFileAdd(ref meshData, children[0]);

                children = GetConstituents(meshes[0], XFileGuid.MeshNormals);
                if (children.Length > 0) XFileAdd(ref meshData, children[0]);

                children = GetConstituents(meshes[0], XFileGuid.MeshVertexColors);
                if (children.Length > 0) XFileAdd(ref meshData, children[0]);

                XFileData[] materialLists = GetConstituents(meshes[0], XFileGuid.MeshMaterialList);
                if (materialLists.Length > 0)
                {
                    XFileSaveData materialListData = XFileAdd(ref meshData, materialLists[0]);

                    XFileSaveData materialData;
                    // Unlike the single-instance children above, every material in the first
                    // material list is copied.
                    foreach(XFileData material in GetConstituents(materialLists[0], XFileGuid.Material))
                    {
                        materialData = XFileAdd(ref materialListData, material);
                        children = GetConstituents(material, XFileGuid.TextureFilename);
                        if (children.Length > 0)
                        {
                            GraphicsStream stream = children[0].Lock();
                            try
                            {
                                string textureName = stream.Read(false);
                                // Drops the last character of the read string, the position that
                                // matches the zero terminator written back below.
                                textureName = textureName.Remove(textureName.Length - 1);
                                string texturePath = Path.Combine(directory, textureName);
                                string pngName = Path.ChangeExtension(textureName, ".png");


                                // A missing texture aborts the whole export. The finally blocks
                                // still unlock and dispose, and nothing is saved.
                                if (!File.Exists(texturePath))
                                {
                                    throw new FileNotFoundException(new FileNotFoundException().Message + ":" + texturePath);
                                }

                                // A 32-bit copy: without alpha, Mono's MakeTransparent paints the key white.
                                Bitmap bmp;
                                // Copying into a new Bitmap lets the source Image be disposed,
                                // releasing its file, before bmp is edited and saved.
                                using (Image image = Image.FromFile(texturePath))
                                    bmp = new Bitmap(image);
                                bmp.MakeTransparent(Color.FromArgb(0,0,0));
                                // Throws for names that resolve outside folder, for example
                                // "..\wall.png".
                                string png = CombineWithinDirectory(folder, pngName);
                                // Creates any subfolders named in the texture path, such as the
                                // "tex" in "tex/wall.png".
                                Directory.CreateDirectory(Path.GetDirectoryName(png));
                                bmp.Save(png, ImageFormat.Png);
                                bmp.Dispose();

                                // Rewinds the locked data and overwrites it with the PNG name
                                // followed by a zero terminator.
                                stream.Seek(0, SeekOrigin.Begin);
                                stream.Write(Encoding.ASCII.GetBytes(pngName + (char)0));
                            }
                            finally
                            {
                                // The data is unlocked before XFileAdd below, which locks it again
                                // to copy the rewritten bytes.
                                children[0].Unlock();
                            }
                            XFileAdd(ref materialData, children[0]);
                        }
                    }
                }
                // Saved only after every object has been added. If an exception occurs, the
                // objects are disposed without saving.
                saveObject.Save();
            }
            finally
            {
                saveObject.Dispose();
                manager.Dispose();
            }
        }

        private static string CombineWithinDirectory(string baseDir, string relative)
        {
            // The root gets a trailing separator so the prefix test rejects siblings: for root
            // "out\", a path under "outX" does not match.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(root, relative));
            // The comparison ignores case, so a root differing only in letter case still counts as
            // inside.
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Texture file name leaves the output directory: " + relative);
            return full;
        }

        XFileData[] GetConstituents(XFileData data, Guid type)
        {
            List<XFileData> found = new List<XFileData>();
            // Looks only at direct children, not deeper descendants.
            for (int i = 0; i < data.NumberChildren; i++)
            {
                XFileData child = data.GetChild(i);
                if (child.Type == type) found.Add(child);
            }
            return found.ToArray();
        }

        XFileData[] GetConstituents(XFile data, Guid type)
        {
            List<XFileData> found = new List<XFileData>();
            for (int i = 0; i < data.NumberChildren; i++)
            {
                XFileData child = data.GetChild(i);
                if (child.Type == type) found.Add(child);
            }
            return found.ToArray();
        }

        /// <summary>
        /// Copies the object's bytes and adds them under parent with the same type but an empty
        /// name and Guid.Empty. Input names and ids are therefore not carried over. The overload
        /// below does the same for a save-data parent.
        /// </summary>
        XFileSaveData XFileAdd(ref XFileSaveObject parent, XFileData data)
        {
            GraphicsStream stream = data.Lock();
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);
            data.Unlock();
            return parent.AddDataObject(data.Type, string.Empty, Guid.Empty, bytes);
        }

        XFileSaveData XFileAdd(ref XFileSaveData parent, XFileData data)
        {
            GraphicsStream stream = data.Lock();
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);
            data.Unlock();
            return parent.AddDataObject(data.Type, string.Empty, Guid.Empty, bytes);
        }
    }
}
