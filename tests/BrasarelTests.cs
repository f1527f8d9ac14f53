/*
 * Checks that the Brasarel Preferences and Log types fall back to defaults when their XML file is
 * missing or broken, and that what they save loads back. Some preference tests save through
 * SaveToXml and reload from the same path. Others serialize a hand-built Preferences with
 * XmlSerializer through WriteAndLoad, so LoadFromXml must merge partial or odd data into the
 * defaults. The log test works on the real file under the home folder, which HomeFile puts back or
 * removes when disposed.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Evtarel.Brasarel;
using Xunit;

namespace Tests
{
    public class BrasarelPreferencesTests
    {
        /// <summary>
        /// The assistant names in the order a load is expected to give them, whatever the file
        /// holds; of these, only detail is hidden by default.
        /// </summary>
        private static readonly string[] AssistantOrder = { "lever", "clock", "sta", "stop", "limit", "geom", "sway", "inst", "detail" };

        /// <summary>
        /// Serializes saved straight to a fresh file and skips SaveToXml, so LoadFromXml reads
        /// exactly the arrays and lists the test built, short or overlong ones included.
        /// </summary>
        private static Preferences WriteAndLoad(TempFolder folder, Preferences saved)
        {
            string path = folder.File("Preferences.xml");
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                new XmlSerializer(typeof(Preferences)).Serialize(stream, saved);
            }
            return Preferences.LoadFromXml(path);
        }

        [Fact]
        public void AMissingFileGivesDefaultsAndSavedSettingsLoadBack()
        {
            using (TempFolder folder = new TempFolder())
            {
                // The Settings subfolder is never created here, so the first load sees a missing
                // file, and SaveToXml must create the folder for the reload to find anything.
                string path = Path.Combine(folder.FullPath, "Settings", "Preferences.xml");

                Preferences preferences = Preferences.LoadFromXml(path);
                Assert.Equal(800, preferences.DrawDistance);
                Assert.Equal(AssistantOrder, preferences.Assistants.Select(a => a.Name));
                Assert.Equal(new[] { "detail" }, preferences.Assistants.Where(a => !a.Visible).Select(a => a.Name));

                preferences.DrawDistance = 1200;
                preferences.Language = "fr";
                preferences.Assistants["clock"].Scale = 30;
                preferences.KeyAssignment.Switch[0] = (int)Keys.H;
                // SaveToXml takes no path, so the loaded Preferences is expected to write back to
                // the path it was read from.
                preferences.SaveToXml();

                Preferences loaded = Preferences.LoadFromXml(path);
                Assert.Equal(1200, loaded.DrawDistance);
                Assert.Equal("fr", loaded.Language);
                Assert.Equal(30, loaded.Assistants["clock"].Scale);
                Assert.Equal((int)Keys.H, loaded.KeyAssignment.Switch[0]);
                Assert.False(loaded.Assistants["detail"].Visible);
            }
        }

        [Fact]
        public void SavedKeysAreLaidOverTheDefaults()
        {
            Preferences saved = new Preferences();
            // Each array has the wrong length: one axis row of two keys, two switch keys and
            // twenty simulation keys, 100 to 119.
            saved.KeyAssignment = new KeyAssignments
            {
                Axis = new[] { new[] { 1, 2 } },
                Switch = new[] { 11, 12 },
                Simulation = Enumerable.Range(100, 20).ToArray(),
            };

            using (TempFolder folder = new TempFolder())
            {
                KeyAssignments keys = WriteAndLoad(folder, saved).KeyAssignment;
                KeyAssignments defaults = KeyAssignments.Default;

                // The two saved keys replace only the start of axis row 0, while Keys.Up and the
                // zeros come from the default row; rows absent from the file stay as in the
                // defaults.
                Assert.Equal(new[] { 1, 2, (int)Keys.Up, 0, 0, 0 }, keys.Axis[0]);
                Assert.Equal(defaults.Axis.Skip(1), keys.Axis.Skip(1));
                // Switch keeps its two saved keys and takes its third and fourth, Keys.Back and
                // Keys.Subtract, from the defaults.
                Assert.Equal(new[] { 11, 12, (int)Keys.Back, (int)Keys.Subtract }, keys.Switch);
                // Ats is not set in the initializer, yet the loaded keys match the defaults.
                Assert.Equal(defaults.Ats, keys.Ats);
                // The twenty saved simulation keys are cut to thirteen, 100 to 112, so the extra
                // entries are dropped.
                Assert.Equal(Enumerable.Range(100, 13), keys.Simulation);
            }
        }

        [Fact]
        public void AssistantsComeInTheirFixedOrder()
        {
            Preferences saved = new Preferences();
            // Clock appears twice with different scales, radar is not one of the known names, and
            // lever is hidden.
            saved.Assistants.Add(new AssistantSettings("clock") { Scale = 30 });
            saved.Assistants.Add(new AssistantSettings("radar"));
            saved.Assistants.Add(new AssistantSettings("lever") { Visible = false });
            saved.Assistants.Add(new AssistantSettings("clock") { Scale = 40 });

            using (TempFolder folder = new TempFolder())
            {
                AssistantSettingsList assistants = WriteAndLoad(folder, saved).Assistants;

                // The load gives the nine known names in their fixed order, with no radar; of the
                // two clock entries, the one with scale 30 is kept.
                Assert.Equal(AssistantOrder, assistants.Select(a => a.Name));
                Assert.Equal(30, assistants["clock"].Scale);
                // Lever's hidden flag is added to the default hidden detail.
                Assert.Equal(new[] { "lever", "detail" }, assistants.Where(a => !a.Visible).Select(a => a.Name));
            }
        }
    }

    public class BrasarelLogTests
    {
        [Fact]
        public void ABrokenLogStartsEmptyAndScenarioStartsAreKept()
        {
            using (HomeFile file = new HomeFile(Path.Combine("BrasaRel", "Settings", "Log.xml")))
            {
                // A truncated document must give an empty log instead of an exception.
                file.Write("<Log><ScenarioStart>");
                Log log = Log.LoadFromXml();
                Assert.Empty(log.ScenarioStart.Files);

                log.ScenarioStart.Files.Add("scenario.xml");
                // One file and one time are added, so both lists can be compared after the round
                // trip.
                log.ScenarioStart.Times.Add(636000000000000000L);
                log.SaveToXml();

                Log loaded = Log.LoadFromXml();
                Assert.Equal(new[] { "scenario.xml" }, loaded.ScenarioStart.Files);
                Assert.Equal(new[] { 636000000000000000L }, loaded.ScenarioStart.Times);
            }
        }
    }
}
