namespace BveConverter
{
    /// <summary>
    /// A background image that the route loads: OutputPath is the file name as the route gives
    /// it, and Interval the number of 25 m blocks that one image spans.
    /// </summary>
    public class RouteFile
    {
        private string outputPath;
        private int interval = 6;

        public RouteFile(string fileName)
        {
            this.outputPath = fileName;
        }

        public string OutputPath
        {
            get { return outputPath; }
        }

        public int Interval
        {
            get { return interval; }
            set { interval = value; }
        }
    }
}
