// Stand-in for Managed DirectX's .x file classes, which can't be had here: it saves and loads text
// .x files whose data objects are of the seven standard templates in XFileGuid. A data object's
// bytes are its template's members in order, little-endian: a DWORD or a FLOAT is 4 bytes, a
// STRING is ASCII ending in a NUL. Binary and compressed .x files are refused.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Microsoft.DirectX.Direct3D
{
    public class XFileManager : IDisposable
    {
        /// <summary>
        /// The standard templates are known already; nothing is registered.
        /// </summary>
        public void RegisterDefaultTemplates()
        {
        }

        /// <summary>
        /// A file's own templates are skipped when it is read; nothing is registered.
        /// </summary>
        public void RegisterXFileTemplates(XFile file)
        {
        }

        public XFileSaveObject CreateSaveObject(string fileName, XFileFormat format)
        {
            // DirectX can also save a binary .x file, but this stub throws NotSupportedException
            // for any format other than Text.
            if (format != XFileFormat.Text)
                throw new NotSupportedException("Only text .x files can be written.");
            return new XFileSaveObject(fileName);
        }

        public XFile FromFile(string fileName)
        {
            return XFileText.Read(fileName);
        }

        public void Dispose()
        {
        }
    }

    public class XFile
    {
        internal readonly List<XFileData> Children = new List<XFileData>();

        public int NumberChildren
        {
            get { return Children.Count; }
        }

        public XFileData GetChild(int index)
        {
            return Children[index];
        }
    }

    public class XFileData
    {
        internal readonly List<XFileData> Children = new List<XFileData>();
        internal byte[] Data;
        private readonly Guid type;
        private GraphicsStream locked;

        internal XFileData(Guid type, byte[] data)
        {
            this.type = type;
            Data = data;
        }

        public Guid Type
        {
            get { return type; }
        }

        public int NumberChildren
        {
            get { return Children.Count; }
        }

        public XFileData GetChild(int index)
        {
            return Children[index];
        }

        public GraphicsStream Lock()
        {
            locked = new GraphicsStream(Data);
            return locked;
        }

        /// <summary>
        /// Keeps what was written to the stream that Lock gave.
        /// </summary>
        public void Unlock()
        {
            Data = locked.ToArray();
            locked = null;
        }
    }

    public class XFileSaveData
    {
        internal readonly List<XFileSaveData> Children = new List<XFileSaveData>();
        internal readonly Guid Type;
        internal readonly string Name;
        internal readonly byte[] Data;

        internal XFileSaveData(Guid type, string name, byte[] data)
        {
            Type = type;
            Name = name;
            Data = data;
        }

        public XFileSaveData AddDataObject(Guid template, string name, Guid id, byte[] data)
        {
            // The id argument is ignored here, so no object GUID reaches the saved file; DirectX
            // writes a given id as <GUID> just after the object's opening brace.
            XFileSaveData child = new XFileSaveData(template, name, data);
            Children.Add(child);
            return child;
        }
    }

    public class XFileSaveObject : IDisposable
    {
        private readonly string fileName;
        private readonly XFileSaveData root = new XFileSaveData(Guid.Empty, null, null);

        internal XFileSaveObject(string fileName)
        {
            this.fileName = fileName;
        }

        public XFileSaveData AddDataObject(Guid template, string name, Guid id, byte[] data)
        {
            return root.AddDataObject(template, name, id, data);
        }

        public void Save()
        {
            XFileText.Write(fileName, root.Children);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Walks the members of a data object in order: a reader turns text into bytes, a writer bytes
    /// into text. A member ends with ';', array elements are separated by ','.
    /// </summary>
    internal abstract class MemberWalker
    {
        protected int Depth;

        protected abstract int Dword();
        protected abstract void Float();
        protected abstract void String();
        protected abstract void End();
        protected abstract void Separator();

        public void Walk(Guid template)
        {
            if (template == XFileGuid.Mesh || template == XFileGuid.MeshNormals)
            {
                Array(Count(), () => Floats(3));
                Array(Count(), () => Array(Count(), () => Dword()));
            }
            else if (template == XFileGuid.MeshTextureCoords)
                Array(Count(), () => Floats(2));
            else if (template == XFileGuid.MeshVertexColors)
                Array(Count(), () => { Dword(); End(); Floats(4); End(); });
            else if (template == XFileGuid.MeshMaterialList)
            {
                Count();
                Array(Count(), () => Dword());
            }
            else if (template == XFileGuid.Material)
            {
                Floats(4);
                End();
                Float();
                End();
                Floats(3);
                End();
                Floats(3);
                End();
            }
            else if (template == XFileGuid.TextureFilename)
            {
                String();
                End();
            }
        }

        private int Count()
        {
            int count = Dword();
            End();
            return count;
        }

        private void Floats(int count)
        {
            Depth++;
            for (int i = 0; i < count; i++)
            {
                Float();
                End();
            }
            Depth--;
        }

        private void Array(int count, Action element)
        {
            Depth++;
            for (int i = 0; i < count; i++)
            {
                if (i > 0)
                    Separator();
                element();
            }
            Depth--;
            End();
        }
    }

    internal static class XFileText
    {
        private static readonly Dictionary<Guid, string> Names = new Dictionary<Guid, string>
        {
            { XFileGuid.Mesh, "Mesh" },
            { XFileGuid.MeshNormals, "MeshNormals" },
            { XFileGuid.MeshTextureCoords, "MeshTextureCoords" },
            { XFileGuid.MeshVertexColors, "MeshVertexColors" },
            { XFileGuid.MeshMaterialList, "MeshMaterialList" },
            { XFileGuid.Material, "Material" },
            { XFileGuid.TextureFilename, "TextureFilename" },
        };

        public static void Write(string fileName, List<XFileSaveData> objects)
        {
            StringBuilder text = new StringBuilder("xof 0303txt 0032\n");
            foreach (XFileSaveData data in objects)
                Write(text, data);
            File.WriteAllText(fileName, text.ToString(), Encoding.ASCII);
        }

        private static void Write(StringBuilder text, XFileSaveData data)
        {
            text.Append(Names[data.Type]).Append(string.IsNullOrEmpty(data.Name) ? " {\n" : " " + data.Name + " {\n");
            new BytesToText(text, data.Data).Walk(data.Type);
            foreach (XFileSaveData child in data.Children)
                Write(text, child);
            text.Append("}\n");
        }

        public static XFile Read(string fileName)
        {
            string text = File.ReadAllText(fileName, Encoding.ASCII);
            if (!text.StartsWith("xof ", StringComparison.Ordinal) || text.Length < 16)
                throw new InvalidDataException(fileName + " is not a .x file.");
            if (text.Substring(8, 4) != "txt ")
                throw new NotSupportedException(fileName + " is a binary or compressed .x file: only text .x files can be read.");

            TextToBytes reader = new TextToBytes(Tokens(text.Substring(16)));
            XFile file = new XFile();
            reader.ReadObjects(file.Children);
            return file;
        }

        private static List<string> Tokens(string text)
        {
            List<string> tokens = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c) || c == ';' || c == ',')
                    i++;
                else if (c == '#' || (c == '/' && i + 1 < text.Length && text[i + 1] == '/'))
                {
                    while (i < text.Length && text[i] != '\n')
                        i++;
                }
                else if (c == '{' || c == '}')
                {
                    tokens.Add(c.ToString());
                    i++;
                }
                else if (c == '"' || c == '<')
                {
                    int end = text.IndexOf(c == '"' ? '"' : '>', i + 1);
                    if (end < 0)
                        throw new InvalidDataException("Unterminated " + c + " in a .x file.");
                    tokens.Add(text.Substring(i, end - i + 1));
                    i = end + 1;
                }
                else
                {
                    int start = i;
                    while (i < text.Length && !char.IsWhiteSpace(text[i]) && ";,{}\"<#".IndexOf(text[i]) < 0)
                        i++;
                    tokens.Add(text.Substring(start, i - start));
                }
            }
            return tokens;
        }

        private sealed class BytesToText : MemberWalker
        {
            private readonly StringBuilder text;
            private readonly BinaryReader data;

            public BytesToText(StringBuilder text, byte[] data)
            {
                this.text = text;
                this.data = new BinaryReader(new MemoryStream(data));
            }

            protected override int Dword()
            {
                int value = data.ReadInt32();
                text.Append(value.ToString(CultureInfo.InvariantCulture));
                return value;
            }

            protected override void Float()
            {
                text.Append(data.ReadSingle().ToString("0.000000", CultureInfo.InvariantCulture));
            }

            protected override void String()
            {
                List<byte> bytes = new List<byte>();
                for (byte b = data.ReadByte(); b != 0; b = data.ReadByte())
                    bytes.Add(b);
                text.Append('"').Append(Encoding.ASCII.GetString(bytes.ToArray())).Append('"');
            }

            protected override void End()
            {
                text.Append(Depth == 0 ? ";\n" : ";");
            }

            protected override void Separator()
            {
                text.Append(Depth == 1 ? ",\n" : ",");
            }
        }

        private sealed class TextToBytes : MemberWalker
        {
            private readonly List<string> tokens;
            private int position;
            private BinaryWriter data;

            public TextToBytes(List<string> tokens)
            {
                this.tokens = tokens;
            }

            private string Next()
            {
                if (position >= tokens.Count)
                    throw new InvalidDataException("A .x file ends inside a data object.");
                return tokens[position++];
            }

            private static bool IsValue(string token)
            {
                return token[0] == '"' || char.IsDigit(token[0]) || "-+.".IndexOf(token[0]) >= 0;
            }

            /// <summary>
            /// Reads data objects into a list until the '}' that closes their parent, or the end.
            /// </summary>
            public void ReadObjects(List<XFileData> objects)
            {
                while (position < tokens.Count && tokens[position] != "}")
                {
                    string token = Next();
                    // DirectX returns a referenced object among its parent's children; this stub
                    // skips a { Name } reference, so that child is missing from the loaded tree.
                    if (token == "template" || token == "{")
                    {
                        // A template declaration, or a reference to a named object: skipped.
                        int depth = token == "{" ? 1 : 0;
                        do
                        {
                            token = Next();
                            if (token == "{") depth++;
                            else if (token == "}") depth--;
                        } while (depth > 0);
                    }
                    else if (token[0] != '<')
                    {
                        if (position < tokens.Count && tokens[position] != "{")
                            position++;
                        if (Next() != "{")
                            throw new InvalidDataException("A .x data object " + token + " has no '{'.");
                        if (position < tokens.Count && tokens[position][0] == '<')
                            position++;
                        objects.Add(ReadObject(token));
                        Next();
                    }
                }
            }

            private XFileData ReadObject(string templateName)
            {
                Guid type = Guid.Empty;
                foreach (KeyValuePair<Guid, string> name in Names)
                {
                    if (string.Equals(name.Value, templateName, StringComparison.OrdinalIgnoreCase))
                        type = name.Key;
                }
                MemoryStream bytes = new MemoryStream();
                data = new BinaryWriter(bytes);
                if (type != Guid.Empty)
                    Walk(type);
                else
                {
                    while (position < tokens.Count && IsValue(tokens[position]))
                        position++;
                }
                XFileData result = new XFileData(type, bytes.ToArray());
                ReadObjects(result.Children);
                return result;
            }

            protected override int Dword()
            {
                int value = (int)uint.Parse(Next(), CultureInfo.InvariantCulture);
                data.Write(value);
                return value;
            }

            protected override void Float()
            {
                data.Write(float.Parse(Next(), NumberStyles.Float, CultureInfo.InvariantCulture));
            }

            protected override void String()
            {
                string token = Next();
                data.Write(Encoding.ASCII.GetBytes(token.Substring(1, token.Length - 2) + '\0'));
            }

            protected override void End()
            {
            }

            protected override void Separator()
            {
            }
        }
    }
}
