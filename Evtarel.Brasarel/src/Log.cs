/*
 * Records recent scenario starts as XML in a per-user settings folder. LoadFromXml builds the
 * folder path, reads Log.xml, and falls back to an empty Log when reading fails. It then stores
 * the folder in the private directory field, which SaveToXml later writes back to. Save and load
 * both swallow every exception, so neither reports a missing or unreadable file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Evtarel.Brasarel
{
    /// <summary>
    /// Recent scenario starts, kept in Log.xml in BrasaRel\Settings under the user's personal
    /// (Documents) folder.
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Set only by LoadFromXml after deserialization, since XmlSerializer skips private fields;
        /// an instance made with new Log() keeps the empty string here.
        /// </summary>
        private string directory = string.Empty;

        private FileAndTime scenarioStart = new FileAndTime();

        private const string Filename = "Log.xml";

        public FileAndTime ScenarioStart
        {
            get { return this.scenarioStart; }
            set { this.scenarioStart = value; }
        }

        public void SaveToXml()
        {
            try
            {
                if (!Directory.Exists(this.directory))
                {
                    Directory.CreateDirectory(this.directory);
                }
                XmlSerializer xs = new XmlSerializer(typeof(Log));
                // FileMode.Create replaces any existing Log.xml rather than appending to it.
                using (FileStream fs = new FileStream(
                    Path.Combine(this.directory, Log.Filename), FileMode.Create))
                {
                    xs.Serialize(fs, this);
                }
            }
            catch
            {
            }
        }

        public static Log LoadFromXml()
        {
            string directory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BrasaRel" + Path.DirectorySeparatorChar + "Settings");
            Log log;
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(Log));
                using (FileStream fs = new FileStream(
                    Path.Combine(directory, Log.Filename),
                    FileMode.Open))
                using (XmlReader reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                {
                    log = (Log)xs.Deserialize(reader);
                }
            }
            catch
            {
                // A missing, unreadable or malformed file yields an empty log with no files or
                // times.
                log = new Log();
            }
            log.directory = directory;
            return log;
        }
    }

    public class FileAndTime
    {
        private List<string> files = new List<string>();

        private List<long> times = new List<long>();

        public List<string> Files
        {
            get { return this.files; }
            set { this.files = value; }
        }

        public List<long> Times
        {
            get { return this.times; }
            set { this.times = value; }
        }
    }
}
