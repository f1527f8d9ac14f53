namespace BveConverter
{
    
    public struct StationEntry
    {
        public string Name;
        public int StartTime;
        public int EndTime;
        public int Offset;
        public int Channel;
        /// <summary>
        /// Fields are filled by position: before goes to EndTime, after to Offset, station_id to
        /// Channel.
        /// </summary>
        public StationEntry(string name,int at,int before,int after,int station_id)
        {
            this.Name = name;
            this.StartTime = at;
            this.EndTime = before;
            this.Offset = after;
            this.Channel = station_id;
        }
    }
}
