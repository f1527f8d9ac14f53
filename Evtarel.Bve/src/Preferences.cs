/*
 * Holds user settings and saves them through XmlSerializer as Preferences.xml. LoadFromXml reads
 * that file from a fixed folder under the user's documents folder. It then overlays the stored key
 * tables onto KeyAssignment.Default, so entries missing from the file keep their defaults. If
 * loading fails, it falls back to a new instance. LoadFromXml also records the folder, which
 * SaveToXml later writes back to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Evtarel.Bve {
	public class Preferences {
		private const string Filename = "Preferences.xml";
		
		/// <summary>
		/// Empty until LoadFromXml sets it. SaveToXml builds its target path from it.
		/// </summary>
		private string directory = string.Empty;
		private bool windowed = true;
		private System.Drawing.Size winSize = new System.Drawing.Size(800, 600);
		private System.Drawing.Size resolution = System.Drawing.Size.Empty;
		private int drawDistance = 600;
		private int anisotropy = 1;
		private int headMotion = 25;
		private string language = string.Empty;
		private ScenarioFormState sceForm = new ScenarioFormState();
		private List<string> hideAssists = new List<string>();
		private KeyAssignment simAssign = KeyAssignment.Default;

		public event EventHandler DrawDistanceChanged;
		public event EventHandler LanguageChanged;
		public event EventHandler HiddenAssistantChanged;
		public event EventHandler WindowSizeChanged;

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor. The field initializers stay in
		/// force for any element missing from the XML.
		/// </summary>
		public Preferences() {}
		
		/// <summary>
		/// FileMode.Create replaces any existing file. Every exception is swallowed, so a caller
		/// cannot tell whether the save happened.
		/// </summary>
		public void SaveToXml() {
			try {
				if (!Directory.Exists(directory)) {
					Directory.CreateDirectory(directory);
				}
				// Writes every public read/write property, ConfigDirectory included. LoadFromXml
				// replaces that stored folder with its own path.
				XmlSerializer xs = new XmlSerializer(typeof(Preferences));
				using (FileStream fs = new FileStream(Path.Combine(directory, Filename), FileMode.Create)) {
					xs.Serialize(fs, this);
				}
			} catch { }
		}
		
		public bool Windowed {
			get { return this.windowed; } set { this.windowed = value; }
		}
		public int HeadMotion {
			get { return this.headMotion; } set { this.headMotion = value; }
		}
		public System.Drawing.Size WindowSize {
			get { return this.winSize; }
			set {
				// Size compares by value, so assigning an equal size raises no event.
				if (this.winSize != value) {
					this.winSize = value;
					if (this.WindowSizeChanged != null) {
						this.WindowSizeChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public System.Drawing.Size ScreenSize {
			get { return this.resolution; } set { this.resolution = value; }
		}
		public int DrawDistance {
			get { return this.drawDistance; }
			set {
				if (this.drawDistance != value) {
					this.drawDistance = value;
					if (this.DrawDistanceChanged != null) {
						this.DrawDistanceChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public int Anisotropy {
			get { return this.anisotropy; } set { this.anisotropy = value; }
		}
		public string Language {
			get { return this.language; }
			set {
				if (this.language != value) {
					this.language = value;
					if (this.LanguageChanged != null) {
						this.LanguageChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public string ConfigDirectory {
			get { return this.directory; } set { this.directory = value; }
		}
		public ScenarioFormState ScenarioForm {
			get { return this.sceForm; } set { this.sceForm = value; }
		}
		/// <summary>
		/// The setter raises the event even when given the same list. Adding items through the
		/// getter raises nothing.
		/// </summary>
		public List<string> HiddenAssistants {
			get { return this.hideAssists; }
			set {
				this.hideAssists = value;
				if (this.HiddenAssistantChanged != null) {
					this.HiddenAssistantChanged(this, EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// The struct comes back by value, but its arrays are shared with this instance, so edits
		/// to them change the stored keys. Use Clone for an independent copy.
		/// </summary>
		public KeyAssignment KeyAssignment {
			get { return this.simAssign; } set { this.simAssign = value; }
		}

		public static Preferences LoadFromXml() {
			string dir = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.Personal),
				"Brasarel" + Path.DirectorySeparatorChar + "Settings");
			Preferences ret;
			try {
				XmlSerializer xs = new XmlSerializer(typeof(Preferences));
				using (FileStream fs = new FileStream(Path.Combine(dir, Filename), FileMode.Open)) {
					ret = (Preferences)xs.Deserialize(fs);
				}
				// Stored arrays may be shorter, longer or missing. For example, a stored Ats of 10
				// entries fills slots 0 to 9 and the default keeps the other 6. A stored Ats of 20
				// entries fills only the 16 default slots.
				KeyAssignment deserialized = ret.KeyAssignment;
				ret.KeyAssignment = KeyAssignment.Default;
				if (deserialized.Axis != null) {
					if (ret.KeyAssignment.Axis != null) {
						// Only rows present in both tables are merged, and a null stored row
						// leaves its default in place.
						for (int i = 0; i < Math.Min(deserialized.Axis.Length, ret.KeyAssignment.Axis.Length); i++) {
							copyArraySafe(deserialized.Axis[i], ret.KeyAssignment.Axis[i]);
						}
					}
				}
				copyArraySafe(deserialized.Switch, ret.KeyAssignment.Switch);
				copyArraySafe(deserialized.Ats, ret.KeyAssignment.Ats);
				copyArraySafe(deserialized.Simulation, ret.KeyAssignment.Simulation);
			} catch {
				// A missing file or unreadable XML ends up here, and the new settings start with
				// "detail" already hidden.
				ret = new Preferences();
				ret.hideAssists.Add("detail");
			}
			// Set on both paths, so a later save targets the folder this method reads from.
			ret.directory = dir;
			return ret;
		}
		/// <summary>
		/// Copies the shorter length from the start of each array. A null on either side copies
		/// nothing.
		/// </summary>
		private static void copyArraySafe(Array source, Array destination) {
			if (source == null || destination == null)
				return;
			Array.Copy(source, 0, destination, 0, Math.Min(source.Length, destination.Length));
		}
	}
}
