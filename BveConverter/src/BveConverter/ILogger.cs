namespace BveConverter
{
    /// <summary>
    /// Receives the converter's progress and error messages; the main window shows them.
    /// </summary>
    public interface ILogger
    {
        void Log(string text);
    }
}
