using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Evtarel.Brasarel
{
    /// <summary>
    /// All the user's preferences.
    /// </summary>
    public class Preferences
    {
        /// <summary>
        /// Not serialized, since it is private. Only LoadFromXml sets it, and SaveToXml writes back
        /// to it.
        /// </summary>
        private string filePath;

        /// <summary>
        /// Whether the simulator is windowed.
        /// </summary>
        private bool windowed = true;

        /// <summary>
        /// Distance of forward/foward-side (train length).
        /// </summary>
        private int drawDist = 800;

        /// <summary>
        /// Distance of backward/foward-side (train length).
        /// </summary>
        private int drawDistBack = 50;

        /// <summary>
        /// Maximum angle in degree of head motion.
        /// </summary>
        private int headMotion = 25;

        /// <summary>
        /// Anisotropy level of the gfx rendering. 
        /// </summary>
        private int anisotropy;

        /// <summary>
        /// Language of the game.
        /// </summary>
        private string language = string.Empty;

        /// <summary>
        /// The settings of the scenario form.
        /// </summary>
        private ScenarioFormState sceForm = new ScenarioFormState();

        /// <summary>
        /// Key assignments.
        /// </summary>
        private KeyAssignments keyAssigns = KeyAssignments.Default;

        /// <summary>
        /// Resolution used when the simulator is windowed,        
        /// </summary>
        private Size resolution = Size.Empty;

        /// <summary>
        /// The size of the window.
        /// </summary>
        private Size winSize = new Size(800, 600);

        /// <summary>
        /// Name of the input plugins.
        /// </summary>
        private List<string> inputPlugins = new List<string>();

        /// <summary>
        /// Settings of the assistants.
        /// </summary>
        private AssistantSettingsList assistants = new AssistantSettingsList();

        /// <summary>
        /// Name of the font which all the assistants uses. 
        /// </summary>
        private string fontName = string.Empty;

        /// <summary>
        /// Font style which all the assistants uses.
        /// </summary>
        private FontStyle fontStyle = FontStyle.Bold;

        /// <summary>
        /// Settings of the timetable assistant.
        /// </summary>
        private AssistantSettings timetable = new AssistantSettings("timetable");

        private bool develop;

        /// <summary>
        /// Occurs when the DrawDistance or the BackDrawDistance setting value is changed.
        /// </summary>
        public event EventHandler DrawDistanceChanged;

        /// <summary>
        /// Occurs when the Language setting value is changed.
        /// </summary>
        public event EventHandler LanguageChanged;

        /// <summary>
        /// Occurs when the WindowSize setting value is changed.
        /// </summary>
        public event EventHandler WindowSizeChanged;

        /// <summary>
        /// Occurs when the InputPlugins setting value is changed.
        /// </summary>
        public event EventHandler InputPluginsChanged;

        /// <summary>
        /// Occurs when the KeyAssignments setting value is changed.
        /// </summary>
        public event EventHandler KeyAssignmentsChanged;

        /// <summary>
        /// Occurs when the font setting value is changed.
        /// </summary>
        public event EventHandler FontChanged;

        /// <summary>
        /// Occurs when the DevelopmentEnabled setting value is changed.
        /// </summary>
        public event EventHandler DevelopmentEnabledChanged;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Preferences"/> class.
        /// </summary>
        public Preferences()
        {
        }

        /// <summary>
        /// Serializes this instance to XmlFile.
        /// </summary>
        public void SaveToXml()
        {
            // A Preferences created with the constructor has no file path, so saving it fails and
            // the error is shown in a message box.
            try
            {
                // Directory  
                string directoryName = Path.GetDirectoryName(this.filePath);
                if (!Directory.Exists(directoryName))
                    Directory.CreateDirectory(directoryName);

                // XMLファイルに書き込む  
                XmlSerializer xs = new XmlSerializer(typeof(Preferences));
                // FileMode.Create replaces any existing file.
                using (FileStream fs = new FileStream(this.filePath, FileMode.Create))
                {
                    xs.Serialize(fs, this);
                }
            }
            catch (Exception e)
            {
                // Unlike Log.SaveToXml, a failed save here is reported to the user rather than
                // swallowed.
                MessageBox.Show(
                    e.Message,
                    "Serialize",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Gets or sets whether the simulator is windowed.
        /// </summary>
        public bool Windowed
        {
            get
            {
                return this.windowed;
            }
            set
            {
                // Windowed, HeadMotion, ScreenSize, Anisotropy and the assistant, timetable and
                // scenario form settings raise no change events.
                this.windowed = value;
            }
        }
        
        /// <summary>
        /// Gets or sets maximum angle in degree of head motion.
        /// </summary>
        public int HeadMotion
        {
            get
            {
                return this.headMotion;
            }
            set
            {
                this.headMotion = value;
            }
        }

        /// <summary>
        /// Gets or sets the size of the window.
        /// </summary>
        public Size WindowSize
        {
            get
            {
                return this.winSize;
            }
            set
            {
                // Size compares by width and height, so the event fires only on a real change.
                if (this.winSize != value)
                {
                    this.winSize = value;

                    if (this.WindowSizeChanged != null)
                    {
                        this.WindowSizeChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets Resolution used when the simulator is windowed.
        /// </summary>
        public Size ScreenSize
        {
            get
            {
                return this.resolution;
            }
            set
            {
                this.resolution = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the font.
        /// </summary>
        public string FontName
        {
            get
            {
                return this.fontName;
            }
            set
            {
                // FontName and FontStyle both raise FontChanged, each only on an actual change.
                if (value != this.fontName)
                {
                    this.fontName = value;

                    if (this.FontChanged != null)
                    {
                        this.FontChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the font style.
        /// </summary>
        public FontStyle FontStyle
        {
            get
            {
                return this.fontStyle;
            }
            set
            {
                if (value != this.fontStyle)
                {
                    this.fontStyle = value;

                    if (this.FontChanged != null)
                    {
                        this.FontChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the distance of forward/forward-side (train length).
        /// </summary>
        public int DrawDistance
        {
            get
            {
                return this.drawDist;
            }
            set
            {
                // DrawDistance and BackDrawDistance share DrawDistanceChanged, so handlers cannot
                // tell from the event alone which one changed.
                if (this.drawDist != value)
                {
                    this.drawDist = value;

                    if (this.DrawDistanceChanged != null)
                    {
                        this.DrawDistanceChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the distance of backward/back-side (train length).
        /// </summary>
        public int BackDrawDistance
        {
            get
            {
                return this.drawDistBack;
            }
            set
            {
                if (this.drawDistBack != value)
                {
                    this.drawDistBack = value;

                    if (this.DrawDistanceChanged != null)
                    {
                        this.DrawDistanceChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets anisotropy level of the gfx rendering.
        /// </summary>
        public int Anisotropy
        {
            get
            {
                return this.anisotropy;
            }
            set
            {
                this.anisotropy = value;
            }
        }

        /// <summary>
        /// Gets or sets the language of the game.
        /// </summary>
        public string Language
        {
            get
            {
                return this.language;
            }
            set
            {
                if (this.language != value)
                {
                    this.language = value;

                    if (this.LanguageChanged != null)
                    {
                        this.LanguageChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets settings of the assistants.
        /// </summary>
        public AssistantSettingsList Assistants
        {
            get
            {
                return this.assistants;
            }
            set
            {
                this.assistants = value;
            }
        }

        /// <summary>
        /// Gets or sets settings of the timetable assistant.
        /// </summary>
        public AssistantSettings Timetable
        {
            get
            {
                return this.timetable;
            }
            set
            {
                this.timetable = value;
            }
        }

        /// <summary>
        /// Gets or sets settings of the scenario selection form.
        /// </summary>
        public ScenarioFormState ScenarioForm
        {
            get
            {
                return this.sceForm;
            }
            set
            {
                this.sceForm = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the input plugins.
        /// </summary>
        public List<string> InputPlugins
        {
            get
            {
                return this.inputPlugins;
            }
            set
            {
                // Raised on every assignment, even of the same list. Adding to or removing from
                // the list in place raises nothing.
                this.inputPlugins = value;

                if (this.InputPluginsChanged != null)
                {
                    this.InputPluginsChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the key assignments.
        /// </summary>
        public KeyAssignments KeyAssignment
        {
            get
            {
                return this.keyAssigns;
            }
            set
            {
                // Compared by reference: assigning a clone with identical keys still raises the
                // event, while editing the current arrays in place does not.
                if (value != this.keyAssigns)
                {
                    this.keyAssigns = value;

                    if (this.KeyAssignmentsChanged != null)
                    {
                        this.KeyAssignmentsChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the whether the develop mode is enabled.
        /// </summary>
        public bool DevelopmentEnabled
        {
            get
            {
                return this.develop;
            }
            set
            {
                if (value != this.develop)
                {
                    this.develop = value;

                    if (this.DevelopmentEnabledChanged != null)
                    {
                        this.DevelopmentEnabledChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Deserializes the specified path as XmlFile and returns deserialized object.
        /// </summary>
        /// <param name="filePath">File path to deserialize.</param>
        /// <returns>Deserialized object of the specified xml file.</returns>
        public static Preferences LoadFromXml(string filePath)
        {
            // Fixes which assistants exist and their order after loading; saved entries with other
            // names are dropped.
            string[] assistantsOrder = new string[]
            {
                "lever", "clock", "sta", "stop", "limit", "geom", "sway", "inst", "detail" 
            };
            Preferences preferences;
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(Preferences));
                // DTDs are ignored and no resolver is set, so no external resources are fetched
                // while reading.
                using (FileStream fs = new FileStream(
                    filePath, FileMode.Open))
                using (XmlReader reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                {
                    // XmlSerializer fills an object made by the constructor, so members absent
                    // from the file keep the defaults set above.
                    preferences = (Preferences)xs.Deserialize(reader);
                }

                // Saved keys are laid over fresh defaults. A file written with fewer slots keeps
                // the defaults for the rest, and extra saved slots are ignored.
                KeyAssignments deserialized = preferences.KeyAssignment;
                preferences.KeyAssignment = KeyAssignments.Default;

                if (deserialized.Axis != null && preferences.KeyAssignment.Axis != null)
                {
                    // Only rows present in both are merged; saved rows beyond the four default
                    // rows are discarded.
                    for (int i = 0;
                        i < Math.Min(deserialized.Axis.Length, preferences.KeyAssignment.Axis.Length);
                        i++)
                    {
                        // A null saved row leaves that default row untouched.
                        copyArraySafe(deserialized.Axis[i], preferences.KeyAssignment.Axis[i]);
                    }
                }
                // Switch, ATS and simulation keys merge the same way, and a null saved array keeps
                // all defaults.
                copyArraySafe(deserialized.Switch, preferences.KeyAssignment.Switch);
                copyArraySafe(deserialized.Ats, preferences.KeyAssignment.Ats);
                copyArraySafe(deserialized.Simulation, preferences.KeyAssignment.Simulation);

                AssistantSettingsList deserializedAssistants = preferences.Assistants;
                preferences.Assistants = new AssistantSettingsList();

                foreach (string name in assistantsOrder)
                {
                    // If a name repeats in the file, only its first entry is kept.
                    int index = deserializedAssistants.IndexOf(name);

                    if (index >= 0)
                    {
                        preferences.Assistants.Add(deserializedAssistants[index]);
                    }
                    else
                    {
                        // An assistant missing from the file gets default settings; "detail" alone
                        // starts hidden.
                        preferences.Assistants.Add(new AssistantSettings(name));

                        if (name == "detail")
                        {
                            // The last item is the one just added.
                            preferences.Assistants[preferences.Assistants.Count - 1].Visible = false;
                        }
                    }
                }
            }
            catch
            {
                // Any failure, including a missing file or an error during the merge above,
                // discards everything read and starts from full defaults.
                preferences = new Preferences();
                foreach (string name in assistantsOrder)
                {
                    preferences.Assistants.Add(new AssistantSettings(name));
                }
                // Same default as the merge path: only "detail" is hidden.
                preferences.Assistants["detail"].Visible = false;
            }

            // Set on both paths, so a later SaveToXml writes to the requested file even when
            // loading failed.
            preferences.filePath = filePath;

            return preferences;
        }

        /// <summary>
        /// Copies the overlapping prefix, and a null on either side changes nothing. Example: a
        /// saved Switch of 2 entries over the default 4 replaces Enter and Add and keeps Back and
        /// Subtract.
        /// </summary>
        private static void copyArraySafe(Array source, Array destination)
        {
            if (source == null || destination == null)
            {
                return;
            }

            Array.Copy(source, 0, destination, 0, Math.Min(source.Length, destination.Length));
        }
    }
}
