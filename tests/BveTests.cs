/*
 * Checks the Bve Preferences and GraphicsConfig settings: defaults for a missing or unreadable
 * file, values surviving SaveToXml, and how saved key lists are merged into the defaults. Bve
 * Preferences.LoadFromXml takes no path and reads Brasarel/Settings/Preferences.xml under the home
 * folder, so these tests go through HomeFile, which restores the user's own file afterwards.
 * GraphicsConfig is loaded from an explicit path in a temporary folder.
 */
using System.IO;
using System.Xml.Serialization;
using Evtarel.Bve;
using Xunit;

namespace Tests
{
    public class BvePreferencesTests
    {
        /// <summary>
        /// The home-folder file that Bve Preferences reads and writes.
        /// </summary>
        private static HomeFile PreferencesFile()
        {
            return new HomeFile(Path.Combine("Brasarel", "Settings", "Preferences.xml"));
        }

        [Fact]
        public void ABrokenFileGivesDefaultsAndSavedSettingsLoadBack()
        {
            using (HomeFile file = PreferencesFile())
            {
                // Text that is not XML must give the defaults: a draw distance of 600 and only
                // detail hidden.
                file.Write("not xml");
                Preferences preferences = Preferences.LoadFromXml();
                Assert.Equal(600, preferences.DrawDistance);
                Assert.Equal(new[] { "detail" }, preferences.HiddenAssistants);

                preferences.DrawDistance = 900;
                preferences.HiddenAssistants.Add("clock");
                preferences.KeyAssignment.Ats[0] = 'X';
                preferences.SaveToXml();

                Preferences loaded = Preferences.LoadFromXml();
                Assert.Equal(900, loaded.DrawDistance);
                // HiddenAssistants keeps insertion order, so clock follows the default detail.
                Assert.Equal(new[] { "detail", "clock" }, loaded.HiddenAssistants);
                Assert.Equal('X', loaded.KeyAssignment.Ats[0]);
                // ConfigDirectory is expected to be the folder of the file read; the next test
                // saves another value to show that the stored one is overridden.
                Assert.Equal(Path.GetDirectoryName(file.FullPath), loaded.ConfigDirectory);
            }
        }

        [Fact]
        public void SavedKeysAreLaidOverTheDefaults()
        {
            Preferences saved = new Preferences();
            saved.ConfigDirectory = "elsewhere";
            // Axis row 0 is null and row 1 holds a single key, while Switch holds four keys.
            saved.KeyAssignment = new KeyAssignment { Axis = new[] { null, new[] { 1 } }, Switch = new[] { 11, 12, 13, 14 } };

            using (HomeFile file = PreferencesFile())
            {
                // HomeFile.Write creates the Settings folder; FileMode.Create makes the file but
                // not a missing directory.
                file.Write(string.Empty);
                using (FileStream stream = new FileStream(file.FullPath, FileMode.Create))
                {
                    new XmlSerializer(typeof(Preferences)).Serialize(stream, saved);
                }

                Preferences loaded = Preferences.LoadFromXml();
                KeyAssignment keys = loaded.KeyAssignment;
                KeyAssignment defaults = KeyAssignment.Default;

                // A null row falls back to the whole default row.
                Assert.Equal(defaults.Axis[0], keys.Axis[0]);
                // A short row keeps its saved key and takes 'A', 'Z' and the zeros from the
                // default row.
                Assert.Equal(new[] { 1, 'A', 'Z', 0, 0, 0 }, keys.Axis[1]);
                // The four saved switch keys are cut to the first three.
                Assert.Equal(new[] { 11, 12, 13 }, keys.Switch);
                Assert.Equal(defaults.Simulation, keys.Simulation);
                // The saved "elsewhere" is replaced by the folder the file was read from.
                Assert.Equal(Path.GetDirectoryName(file.FullPath), loaded.ConfigDirectory);
            }
        }
    }

    public class GraphicsConfigTests
    {
        [Fact]
        public void AMissingFileGivesDefaultsAndSavedSettingsLoadBack()
        {
            using (TempFolder folder = new TempFolder())
            {
                // Nothing is written yet, so the load below sees a missing file and gives windowed
                // mode with a back-buffer width of 0.
                string path = folder.File(GraphicsConfig.Filename);

                GraphicsConfig config = GraphicsConfig.LoadFromXml(path);
                Assert.True(config.Windowed);
                Assert.Equal(0, config.BackBufferWidth);

                config.BackBufferWidth = 1024;
                config.BackBufferHeight = 768;
                config.Windowed = false;
                // SaveToXml takes no path, so the config writes back to the path it was loaded
                // from.
                config.SaveToXml();

                GraphicsConfig loaded = GraphicsConfig.LoadFromXml(path);
                Assert.Equal(1024, loaded.BackBufferWidth);
                Assert.Equal(768, loaded.BackBufferHeight);
                Assert.False(loaded.Windowed);
            }
        }
    }
}
