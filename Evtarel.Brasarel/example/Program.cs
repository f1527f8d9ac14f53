using System;
using System.IO;

namespace Evtarel.Brasarel.Example
{
    /// <summary>
    /// Loads the preferences file named on the command line, lengthens the draw distance and saves
    /// it; then records a scenario start in the log kept under the home folder.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.Error.WriteLine("usage: mono BrasarelExample.exe <preferences.xml> [scenario file]");
                return 1;
            }

            Preferences preferences = Preferences.LoadFromXml(args[0]);
            Console.WriteLine("Draw distance: " + preferences.DrawDistance);
            preferences.DrawDistance += 100;
            preferences.SaveToXml();
            Console.WriteLine("Saved draw distance " + preferences.DrawDistance + " to " + args[0]);
            Console.WriteLine("Assistants: " + string.Join(", ", preferences.Assistants.ConvertAll(a => a.Name + (a.Visible ? string.Empty : " (hidden)")).ToArray()));

            Log log = Log.LoadFromXml();
            log.ScenarioStart.Files.Add(args.Length > 1 ? Path.GetFullPath(args[1]) : "example scenario");
            log.ScenarioStart.Times.Add(DateTime.Now.Ticks);
            log.SaveToXml();
            Console.WriteLine("Scenario starts in the log: " + log.ScenarioStart.Files.Count);
            return 0;
        }
    }
}
