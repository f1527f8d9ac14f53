/*
 * Writes a station list as text: a fixed header line, then one line per station giving its index,
 * name, start time, end time, stop time, offset in whole seconds and channel. Times go through
 * time, which turns sentinel values into codes and formats all others as h:m:s.
 */
using System.Collections.Generic;

using System.IO;

namespace BveConverter
{
    public class StationListWriter
    {
        static string time(int dt)
        {
            switch (dt)
            {
                // -1 means no time, the value ParseTimeToMilliseconds returns for empty text.
                case -1: return string.Empty;
                case int.MaxValue: return "t";
                case int.MinValue: return "p";
            }
            return App.Utilities.PathHelper.FormatTime(dt);
        }

        public static void WriteStationList(ILogger logger, List<StationEntry> stations, string filename)
        {
            logger.Log("Create station list " + filename);
            using (StreamWriter sw = new StreamWriter(filename))
            {
                sw.WriteLine("brasarel station list 0.02");
                for (int i = 0; i < stations.Count; i++)
                {
                    int stop = -1;
                    // The stop column is the end time minus the offset when the end is a real
                    // time, otherwise the start time, otherwise empty. An end of 36,000,000 with
                    // an offset of 30,000 gives "09:59:30", and the offset column shows 30.
                    if (stations[i].EndTime != int.MaxValue && stations[i].EndTime >= 0)
                        stop = stations[i].EndTime - stations[i].Offset;
                    else if (stations[i].StartTime >= 0)
                        stop = stations[i].StartTime;

                    sw.WriteLine("Sta{0},{1},{2},{3},{4},{5},{6}",
                        i.ToString(),
                        stations[i].Name,
                        time(stations[i].StartTime),
                        time(stations[i].EndTime),
                        time(stop),
                        stations[i].Offset / 1000,
                        stations[i].Channel);
                }
            }
        }
    }
}
