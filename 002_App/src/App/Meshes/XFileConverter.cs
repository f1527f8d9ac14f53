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
        string dir;
        string name;
        public XFileConverter(string filename)
        {
            this.filename = filename;
            name = Path.GetFileName(filename);
            dir = Path.GetDirectoryName(filename);
        }

        /// <summary>
        /// Copies only the first top-level mesh, with its texture coordinates, normals, vertex
        /// colours and material list, into a text .x file in odir. Texture images are rewritten as
        /// PNG. The input must contain at least one mesh.
        /// </summary>
        public void ExportWithTextures(string odir)
        {
            if (!Directory.Exists(odir)) Directory.CreateDirectory(odir);


            Microsoft.DirectX.Direct3D.XFileManager xfm = new Microsoft.DirectX.Direct3D.XFileManager();
            Microsoft.DirectX.Direct3D.XFileSaveObject so
                = xfm.CreateSaveObject(Path.Combine(odir, name), XFileFormat.Text);
            // The default templates must be registered before FromFile, or the standard nodes
            // cannot be read. The file's own templates are added after loading.
            xfm.RegisterDefaultTemplates();
            try
            {
                XFile xf = xfm.FromFile(filename);
                xfm.RegisterXFileTemplates(xf);

                XFileData[] meshes = GetConstituents(xf, XFileGuid.Mesh);
                XFileSaveData sm = null;
                if (meshes.Length > 0) sm = XFileAdd(ref so, meshes[0]);

                XFileData[] xm = GetConstituents(meshes[0], XFileGuid.MeshTextureCoords);
                if (xm.Length > 0) XFileAdd(ref sm, xm[0]);

                xm = GetConstituents(meshes[0], XFileGuid.MeshNormals);
                if (xm.Length > 0) XFileAdd(ref sm, xm[0]);

                xm = GetConstituents(meshes[0], XFileGuid.MeshVertexColors);
                if (xm.Length > 0) XFileAdd(ref sm, xm[0]);

                XFileData[] ml = GetConstituents(meshes[0], XFileGuid.MeshMaterialList);
                if (ml.Length > 0)
                {
                    XFileSaveData sml = XFileAdd(ref sm, ml[0]);

                    XFileSaveData r;
                    foreach(XFileData fm in GetConstituents(ml[0], XFileGuid.Material))
                    {
                        r = XFileAdd(ref sml, fm);
                        xm = GetConstituents(fm, XFileGuid.TextureFilename);
                        if (xm.Length > 0)
                        {
                            GraphicsStream gs = xm[0].Lock();
                            try
                            {
                                string fstr = gs.Read(false);
                                // Removes the terminating NUL of the stored file name.
                                fstr = fstr.Remove(fstr.Length - 1);
                                string iff = Path.Combine(dir, fstr);
                                // The new name keeps the original relative path with only the extension
                                // changed. It is written back into the mesh data.
                                string nfn = Path.ChangeExtension(fstr, ".png");


                                if (!File.Exists(iff))
                                {
                                    var nfex = new FileNotFoundException();
                                    throw new FileNotFoundException(nfex.Message + ":" + iff);
                                }

                                // A 32-bit copy: without alpha, Mono's MakeTransparent paints the key white.
                                Bitmap bmp;
                                using (Image image = Image.FromFile(iff))
                                    bmp = new Bitmap(image);
                                // Pure black pixels become transparent in the PNG.
                                bmp.MakeTransparent(Color.FromArgb(0,0,0));
                                string png = CombineWithinDirectory(odir, nfn);
                                Directory.CreateDirectory(Path.GetDirectoryName(png));
                                bmp.Save(png, ImageFormat.Png);
                                bmp.Dispose();

                                // Overwrites the file name in the locked buffer, NUL-terminated, before
                                // the node is copied. This way the saved mesh refers to the PNG.
                                gs.Seek(0, SeekOrigin.Begin);
                                gs.Write(Encoding.ASCII.GetBytes(nfn + (char)0));
                            }
                            finally
                            {
                                xm[0].Unlock();
                            }
                            XFileAdd(ref r, xm[0]);
                        }
                    }
                }
                so.Save();
            }
            finally
            {
                so.Dispose();
                xfm.Dispose();
            }
        }

        /// <summary>
        /// Resolves relative under baseDir, where empty means the current directory, and throws if
        /// the result lies outside it. The trailing separator keeps "out2" from passing the prefix
        /// check for "out".
        /// </summary>
        private static string CombineWithinDirectory(string baseDir, string relative)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(root, relative));
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Texture file name leaves the output directory: " + relative);
            return full;
        }

        XFileData[] GetConstituents(XFileData data, Guid type)
        {
            List<XFileData> r = new List<XFileData>();
            for (int i = 0; i < data.NumberChildren; i++)
            {
                XFileData child = data.GetChild(i);
                if (child.Type == type) r.Add(child);
            }
            return r.ToArray();
        }

        XFileData[] GetConstituents(XFile data, Guid type)
        {
            List<XFileData> r = new List<XFileData>();
            for (int i = 0; i < data.NumberChildren; i++)
            {
                XFileData child = data.GetChild(i);
                if (child.Type == type) r.Add(child);
            }
            return r.ToArray();
        }

        /// <summary>
        /// Copies only the node's raw bytes, with an empty name and GUID, and no children. That is
        /// why each needed child is added explicitly.
        /// </summary>
        XFileSaveData XFileAdd(ref XFileSaveObject o, XFileData d)
        {
            GraphicsStream q = d.Lock();
            byte[] bdata = new byte[q.Length];
            q.Read(bdata, 0, bdata.Length);
            d.Unlock();
            return o.AddDataObject(d.Type, string.Empty, Guid.Empty, bdata);
        }

        XFileSaveData XFileAdd(ref XFileSaveData o, XFileData d)
        {
            GraphicsStream q = d.Lock();
            byte[] bdata = new byte[q.Length];
            q.Read(bdata, 0, bdata.Length);
            d.Unlock();
            return o.AddDataObject(d.Type, string.Empty, Guid.Empty, bdata);
        }
    }
}
