/*
 * Writes a map script through one StreamWriter that the constructor opens, putting the header line
 * first before any statement. The named Write methods pass their arguments to the private Write
 * helper, which joins them with commas inside Name(...);. Comments and positions are written raw.
 * Lines appear in call order, and StreamWriter may buffer them until Dispose, so the file is
 * complete only once the writer is disposed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace BveConverter
{
    /// <summary>
    /// Writes the converted route as a map script: a first line naming the format, then one
    /// statement a line, "Name(arg1,arg2,...);", with numbers in the invariant culture.
    /// </summary>
    public class MapScriptWriter : IDisposable
    {
        /// <summary>
        /// Owned from construction until Dispose; every statement goes through it.
        /// </summary>
        private StreamWriter writer;

        public MapScriptWriter(string outputPath)
        {
            // StreamWriter(string) creates the file or overwrites an existing one, encoding it as
            // UTF-8 without a byte order mark.
            writer = new StreamWriter(outputPath);
            writer.WriteLine("brasarel map 0.02");
        }

        private void Write(string name, params object[] arguments)
        {
            // Each argument is formatted in the invariant culture, so 0.5f prints as 0.5 and never
            // 0,5, whose comma would split one argument in two; a null argument becomes an empty
            // string. Example: Write("Curve", 600f, 0.1f) gives Curve(600,0.1);.
            string[] texts = new string[arguments.Length];
            for (int i = 0; i < arguments.Length; i++)
                texts[i] = Convert.ToString(arguments[i], CultureInfo.InvariantCulture);
            writer.WriteLine(name + "(" + string.Join(",", texts) + ");");
        }

        public void WriteComment(string text)
        {
            writer.WriteLine("//" + text);
        }

        public void WritePosition(int position)
        {
            // A position is a bare number ended by ';', such as 125;, with no name or parentheses.
            writer.WriteLine(position.ToString(CultureInfo.InvariantCulture) + ";");
        }

        public void WriteGauge(int gauge) { Write("Gauge", gauge); }

        public void WriteCurve(float radius, float cant) { Write("Curve", radius, cant); }

        public void WriteTurn(float ratio) { Write("Turn", ratio); }

        public void WritePitch(float pitch) { Write("Pitch", pitch); }

        public void WriteTrackPosition(string track, float x, float y) { Write("TrackPosition", track, x, y); }

        public void WriteCabBrighten(float value) { Write("CabBrighten", value); }

        public void WriteStationPut(int station, int backward, int forward) { Write("StationPut", station, backward, forward); }

        public void WriteRepeaterBegin0(string key, string structure, int track) { Write("RepeaterBegin0", key, structure, track); }

        public void WriteRepeaterBegin(string key, string structure, int track, float x, float yaw, int interval)
        {
            Write("RepeaterBegin", key, structure, track, x, yaw, interval);
        }

        /// <summary>
        /// The queue is enumerated, not dequeued, so it keeps its items. Structures A and B give
        /// RepeaterBeginWithQueue(key,A,B,track);, and an empty queue gives
        /// RepeaterBeginWithQueue(key,track);.
        /// </summary>
        public void WriteRepeaterBeginWithQueue(string key, Queue<string> structures, string track)
        {
            List<object> arguments = new List<object>();
            arguments.Add(key);
            arguments.AddRange(structures);
            arguments.Add(track);
            Write("RepeaterBeginWithQueue", arguments.ToArray());
        }

        public void WriteRepeaterEnd(string key) { Write("RepeaterEnd", key); }

        public void WriteRollingNoise(int sound) { Write("RollingNoise", sound); }

        public void WriteStructurePut0(string structure, int track) { Write("StructurePut0", structure, track); }

        public void WriteStructureBetween(string structure, int track1, int track2) { Write("StructureBetween", structure, track1, track2); }

        public void WriteStructurePut(string structure, string track, float x, float y, int z, float yaw)
        {
            Write("StructurePut", structure, track, x, y, z, yaw);
        }

        public void WriteBackgroundChange(string background) { Write("BackgroundChange", background); }

        public void Dispose()
        {
            writer.Dispose();
        }
    }
}
