/*
 * Drives the route converter and the template parser end to end. Route tests either call
 * MyForm.ConvertRoute, which writes Map.txt, Station.txt and Structure.txt into an output folder
 * and reports in the window's multiline log box, or use a RouteReader directly with a ListLogger
 * that records each log line. Both kinds then compare the map script line by line. The template
 * tests split statements into SegmentList segments and expand $Sub, $Chr and $Rnd through a
 * TemplateEngine.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Templating;
using BveConverter;
using Xunit;

// The main window is made by several test classes; Windows Forms under Mono wants one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// An ILogger that keeps each logged text in order, so tests can check messages, their position
    /// and their count.
    /// </summary>
    internal sealed class ListLogger : ILogger
    {
        public readonly List<string> Lines = new List<string>();

        public void Log(string text)
        {
            Lines.Add(text);
        }

        /// <summary>
        /// The text of the main window's log box.
        /// </summary>
        public static string WindowLog(MyForm form)
        {
            // Finds the log box as the one multiline TextBox among the form's direct controls;
            // Single throws if there is none or more than one.
            return form.Controls.OfType<TextBox>().Single(box => box.Multiline).Text;
        }
    }

    public class RouteConversionTests
    {
        /// <summary>
        /// Converts the route through a RouteReader and gives the map script without its first line.
        /// </summary>
        private static string[] Convert(string route, ListLogger logger)
        {
            using (TempFolder folder = new TempFolder())
            {
                File.WriteAllText(folder.File("route.csv"), route);
                new RouteReader(logger).ConvertRoute(folder.File("route.csv"), folder.File("Map.txt"));
                // The first line of Map.txt is the "brasarel map" header, skipped so tests compare
                // only the commands.
                return File.ReadAllLines(folder.File("Map.txt")).Skip(1).ToArray();
            }
        }

        [Fact]
        public void TheWindowConvertsARouteToAMapScript()
        {
            using (TempFolder folder = new TempFolder())
            using (MyForm form = new MyForm())
            {
                // The route mixes a comment, a $Sub assignment later used as a FreeObj index, a
                // line with no valid syntax, and structure and texture loads, so one conversion
                // exercises every output file.
                File.WriteAllText(folder.File("route.csv"),
                    "; test route\n" +
                    "With Track\n" +
                    "0, .RailStart(1; 3.8; 0; 2)\n" +
                    "$Sub(0) = 4\n" +
                    "50, .Curve(-600; 105)\n" +
                    "137, .FreeObj(1; $Sub(0); 2; 1; 90)\n" +
                    "Nonsense\n" +
                    "200, .RailEnd(1)\n" +
                    "Structure.Rail(2).Load(rail2.csv)\n" +
                    "Texture.Background(0) sky.png\n");
                string output = Path.Combine(folder.FullPath, "output");

                form.ConvertRoute(folder.File("route.csv"), output);

                // The semicolon comment becomes a // comment, and Curve's 105 becomes -105. The
                // free object at 137 is written from the block start 125 with 12 passed to
                // StructurePut, after which the script returns to 137. At the RailEnd at 200, the
                // track position is written at 175 and at 200 before the repeater ends.
                Assert.Equal(new[]
                {
                    "brasarel map 0.02",
                    "// test route",
                    "0;", "RepeaterBegin0(Rail1,Rail2,1);", "TrackPosition(1,3.8,0);",
                    "50;", "Curve(-600,-105);",
                    "137;", "125;", "StructurePut(Freeobj4,1,2,1,12,90);", "137;",
                    "200;", "175;", "TrackPosition(1,3.8,0);", "200;", "TrackPosition(1,3.8,0);", "RepeaterEnd(Rail1);",
                }, File.ReadAllLines(Path.Combine(output, "Map.txt")));
                // Bad syntax is logged with its line number counted from 1, here 7 for Nonsense,
                // and the lines after it are still converted.
                Assert.Contains("[ERROR] Invalid syntax 'Nonsense' (line 7)", ListLogger.WindowLog(form));
                Assert.True(File.Exists(Path.Combine(output, "Station.txt")));

                string[] structures = File.ReadAllLines(Path.Combine(output, "Structure.txt"));
                Assert.Equal("brasarel structure list 0.02", structures[0]);
                Assert.Contains("Rail2,rail2.csv", structures);
                Assert.Contains("Background0,sky.png", structures);
                // Structure.txt also lists built-in structures under RouteReader.DefaultPath, such
                // as the speed-limit end sign, though the route never loads them.
                Assert.Contains("SpeedlimEnd," + RouteReader.DefaultPath + "SpeedlimEnd.x", structures);
                Assert.Contains("Create structure list " + Path.Combine(output, "Structure.txt"), ListLogger.WindowLog(form));
            }
        }

        [Fact]
        public void TheWindowLogsARouteItCannotRead()
        {
            using (TempFolder folder = new TempFolder())
            using (MyForm form = new MyForm())
            {
                // The source file does not exist, so the last non-blank log line must be an error,
                // and no Map.txt is written.
                form.ConvertRoute(folder.File("missing.csv"), folder.FullPath);

                Assert.StartsWith("[ERROR] ", ListLogger.WindowLog(form).Split('\n').Last(line => line.Trim().Length > 0));
                Assert.False(File.Exists(folder.File("Map.txt")));
            }
        }

        [Fact]
        public void StationsGoToTheStationList()
        {
            using (TempFolder folder = new TempFolder())
            {
                // Alpha sets a departure and a stop time of 20, Beta passes plain text, and Gamma
                // sets both times and a 0 in its fifth argument.
                File.WriteAllText(folder.File("route.csv"),
                    "With Track\n" +
                    "0, .Sta(Alpha; ; 8.3015; ; ; ; ; ; 20), .Stop(1; 5; 6)\n" +
                    "500, .Sta(Beta; p; t), .Stop(1)\n" +
                    "1000, .Sta(Gamma; 9.00; 9.0130; ; 0)\n");
                ListLogger logger = new ListLogger();
                RouteReader reader = new RouteReader(logger);
                reader.ConvertRoute(folder.File("route.csv"), folder.File("Map.txt"));
                StationListWriter.WriteStationList(logger, reader.Stations, folder.File("Station.txt"));

                // Times in hh.mmss form become hh:mm:ss, so 8.3015 gives 08:30:15. The fifth
                // column is the departure less the stop time: 20 seconds for Alpha, and 30 where
                // none is given. The text p and t is copied as given, and Gamma's 0 makes its last
                // column 0 where the others have 1.
                Assert.Equal(new[]
                {
                    "brasarel station list 0.02",
                    "Sta0,Alpha,,08:30:15,08:29:55,20,1",
                    "Sta1,Beta,p,t,,30,1",
                    "Sta2,Gamma,09:00:00,09:01:30,09:01:00,30,0",
                }, File.ReadAllLines(folder.File("Station.txt")));
                // Stop(1; 5; 6) becomes StationPut(0,-5,6) with the 5 negated, and Stop(1) takes 5
                // for both values.
                Assert.Equal(new[] { "StationPut(0,-5,6);", "StationPut(1,-5,5);" },
                    File.ReadAllLines(folder.File("Map.txt")).Where(line => line.StartsWith("StationPut")));
                // Only the two progress lines are logged, so nothing in this route counts as an
                // error.
                Assert.Equal(new[] { "Convert route " + folder.File("route.csv"), "Create station list " + folder.File("Station.txt") }, logger.Lines);
            }
        }

        [Fact]
        public void RailChangesRampOverOneBlockAndPolesStayOnTheirGrid()
        {
            string[] map = Convert(
                "With Track\n" +
                "0, .RailStart(1; 0; 0; 0)\n" +
                "100, .Rail(1; 2)\n" +
                "130, .Pole(1; 0; 1; 50; 0)\n" +
                // A pole set before its rail starts keeps its own offset.
                "140, .Pole(2; 1; 1; 50; 0)\n" +
                "160, .RailStart(2; 5; 0; 0)\n", new ListLogger());

            // At the Rail change at 100, the old position is written again at 75, one block
            // earlier, so the shift to 2 ramps over that block. Pole 1, set at 130, is written at
            // 150, the next multiple of its 50 interval. Pole 2, set at 140 before rail 2 starts
            // at 160, is written at 200.
            Assert.Equal(new[]
            {
                "0;", "RepeaterBegin0(Rail1,Rail0,1);", "TrackPosition(1,0,0);",
                "100;", "75;", "TrackPosition(1,0,0);", "100;", "TrackPosition(1,2,0);",
                "130;", "150;", "RepeaterBegin(Pole1,Pole0_0,1,0,180,50);", "130;",
                "140;", "160;", "RepeaterBegin0(Rail2,Rail0,2);", "TrackPosition(2,5,0);",
                "200;", "RepeaterBegin(Pole2,Pole1_0,2,-3.8,0,50);", "160;",
            }, map);
        }

        [Fact]
        public void SpeedLimitDigitsAreCentredOnTheSign()
        {
            // The three limits are 120 on side 1, 0 on side -1, and 80 on side 0.
            string[] map = Convert("Track.Limit(120; 1; 0)\nTrack.Limit(0; -1)\nTrack.Limit(80; 0)\n", new ListLogger());

            // The three digits of 120 are centred on x 2.2 in steps of 0.2, written from the last
            // digit at 2.4 to the first at 2.0. The limit of 0 puts the end sign and its pole at
            // -2.2, and the limit on side 0 adds nothing.
            Assert.Equal(new[]
            {
                "StructurePut(SpeedlimBegin,0,2.2,0,0,0);",
                "StructurePut(Speedlim0,0,2.4,0,0,0);",
                "StructurePut(Speedlim2,0,2.2,0,0,0);",
                "StructurePut(Speedlim1,0,2,0,0,0);",
                "StructurePut(SpeedlimPole,0,2.2,0,0,0);",
                "StructurePut(SpeedlimEnd,0,-2.2,0,0,0);",
                "StructurePut(SpeedlimPole,0,-2.2,0,0,0);",
            }, map.Where(line => line != "0;"));
        }

        [Fact]
        public void BadValuesAreLoggedAndTheRestOfTheLineGoesOn()
        {
            ListLogger logger = new ListLogger();
            string[] map = Convert("Track.Sta(Delta; 8.3)\nTrack.Turn(5), Track.Pitch(2)\n", logger);

            // The invalid Turn value 5 is written as 0, and Pitch on the same line is still
            // converted.
            Assert.Equal(new[] { "Turn(0);", "Pitch(2);" }, map);
            Assert.Equal(2, logger.Lines.Count(line => line.StartsWith("[ERROR]")));
            Assert.EndsWith("(line 1)", logger.Lines[1]);
            Assert.Equal("[ERROR] Invalid Value '5' (line 2)", logger.Lines[2]);
        }
    }

    public class TemplatingTests
    {
        /// <summary>
        /// Flattens each segment to its name followed by its arguments, for easy comparison.
        /// </summary>
        private static string[][] Parse(string text)
        {
            SegmentList segments = new SegmentList(new TemplateEngine());
            segments.Parse(text);
            return segments.Select(segment => new[] { segment.SegmentName }.Concat(segment.Arguments).ToArray()).ToArray();
        }

        [Fact]
        public void StatementsSplitIntoNamedSegmentsWithArguments()
        {
            // Names are lower-cased, and text after a closing bracket becomes a segment with an
            // empty name, as sky.png does. Semicolons split arguments, but a bracketed group such
            // as (2;3) stays one argument, and trailing spaces add nothing.
            Assert.Equal(new[] { new[] { "structure" }, new[] { "rail", "1" }, new[] { "load", "a.csv" } }, Parse("Structure.Rail(1).Load(a.csv)"));
            Assert.Equal(new[] { new[] { "texture" }, new[] { "background", "0" }, new[] { "", "sky.png" } }, Parse("Texture.Background (0) sky.png"));
            Assert.Equal(new[] { new[] { "$sub", "2" }, new[] { "=", "x", "y" } }, Parse("$Sub(2) = x;y"));
            Assert.Equal(new[] { new[] { "track" }, new[] { "put", "1", "(2;3)" } }, Parse("Track.Put(1; (2;3))"));
            Assert.Equal(new[] { new[] { "track" }, new[] { "put", "1" } }, Parse("Track.Put(1) "));

            SegmentList segments = new SegmentList(new TemplateEngine());
            segments.Parse("Track.Pole(1)");
            // Reading an argument past those given yields an empty string.
            Assert.Equal(string.Empty, segments[1].Arguments[4]);
        }

        [Fact]
        public void ExpandReplacesSubChrAndRndAndKeepsUnknownNames()
        {
            TemplateEngine engine = new TemplateEngine();
            engine.SlotValues[1] = "abc";

            // $Sub(1) gives slot 1's value, $Chr(65) gives the character A, $Rnd(3;3) can only
            // give 3, and the unknown $Foo(1) is left as written.
            Assert.Equal("a abc bA$Foo(1)3", engine.Expand("a $Sub(1) b$Chr(65)$Foo(1)$Rnd(3;3)"));
            // Both bounds of $Rnd are inclusive; twenty draws check that no value falls outside 1
            // to 3.
            for (int i = 0; i < 20; i++)
                Assert.InRange(int.Parse(engine.Expand("$Rnd(1;3)")), 1, 3);
        }
    }
}
