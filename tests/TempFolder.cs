using System;
using System.IO;

namespace Tests
{
    /// <summary>
    /// A new empty folder under the system's temporary folder, removed with its files on Dispose.
    /// </summary>
    internal sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            FullPath = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(FullPath);
        }

        public string FullPath { get; }

        public string File(string name)
        {
            return Path.Combine(FullPath, name);
        }

        public void Dispose()
        {
            Directory.Delete(FullPath, true);
        }
    }
}
