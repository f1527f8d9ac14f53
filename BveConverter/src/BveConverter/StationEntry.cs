/*
 * Holds one station row for StationListWriter; times are in milliseconds, and -1, int.MaxValue and
 * int.MinValue print as blank, "t" and "p".
 */
namespace BveConverter
{
    
    public struct StationEntry
    {
        public string Name;
        public int StartTime;
        public int EndTime;
        /// <summary>
        /// Milliseconds, written as whole seconds and subtracted from a real EndTime to give the
        /// stop time.
        /// </summary>
        public int Offset;
        public int Channel;
        public StationEntry(string name,int startTime,int endTime,int offset,int channel)
        {
            this.Name = name;
            this.StartTime = startTime;
            this.EndTime = endTime;
            this.Offset = offset;
            this.Channel = channel;
        }
    }
}
