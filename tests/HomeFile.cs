using System;
using System.IO;

namespace Tests
{
    /// <summary>
    /// A settings file under the home folder, which the libraries read on their own: the file
    /// found there is put back on Dispose, and a file that was not there is removed.
    /// </summary>
    internal sealed class HomeFile : IDisposable
    {
        private readonly byte[] saved;

        public HomeFile(string relativePath)
        {
            FullPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), relativePath);
            if (File.Exists(FullPath))
                saved = File.ReadAllBytes(FullPath);
        }

        public string FullPath { get; }

        public void Write(string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FullPath));
            File.WriteAllText(FullPath, text);
        }

        public void Dispose()
        {
            if (saved != null)
                File.WriteAllBytes(FullPath, saved);
            else if (File.Exists(FullPath))
                File.Delete(FullPath);
        }
    }
}
