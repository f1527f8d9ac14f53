/*
 * Holds the back-buffer size and windowed flag, read from and written to an XML file with
 * XmlSerializer. LoadFromXml records the file path, so a later SaveToXml writes back to that same
 * file.
 */
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;

namespace Evtarel.Bve
{
    public class GraphicsConfig
    {
        public const string Filename = "GraphicsConfig.xml";
        public int BackBufferWidth;
        public int BackBufferHeight;

        /// <summary>
        /// Private, so XmlSerializer neither reads nor writes it; only LoadFromXml sets it.
        /// </summary>
        private string xmlfile;

        /// <summary>
        /// GraphicsConfig を xml 形式で読み込む
        /// </summary>
        /// <param name="fileName">xml ファイル名</param>
        /// <returns></returns>
        public static GraphicsConfig LoadFromXml(string fileName)
        {
            GraphicsConfig config;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(GraphicsConfig));
                using (FileStream myFileStream = new FileStream(fileName, FileMode.Open))
                {
                    config = (GraphicsConfig)serializer.Deserialize(myFileStream);
                }
            }
            catch
            {
                // Any failure, such as a missing file or malformed XML, yields defaults: width and
                // height 0, Windowed true.
                config = new GraphicsConfig();
            }
            // The path is kept even after a failed load, so a later save creates the file there.
            config.xmlfile = fileName;

            return config;
        }

        /// <summary>
        /// GraphicsConfig を xml 形式で読み込む
        /// </summary>
        /// <returns></returns>
        public static GraphicsConfig LoadFromXml()
        {
            // The default location is the executable's startup folder.
            return LoadFromXml(Application.StartupPath + Path.DirectorySeparatorChar + Filename);
        }

        /// <summary>
        /// GraphicsConfig を xml 形式で書き込む
        /// </summary>
        public void SaveToXml()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(GraphicsConfig));
                // FileMode.Create overwrites an existing file, and any exception is caught and
                // ignored.
                using (FileStream myFileStream = new FileStream(xmlfile, FileMode.Create))
                {
                    serializer.Serialize(myFileStream, this);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// This default also applies when the XML lacks this element, because the serializer
        /// constructs the object before filling fields.
        /// </summary>
        public bool Windowed = true;
    }
}
