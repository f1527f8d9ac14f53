using System;

namespace Evtarel.Bve.Example {
	/// <summary>
	/// Loads and saves the graphics settings file named on the command line, then the preferences
	/// kept under the home folder.
	/// </summary>
	public class Program {
		public static int Main(string[] args) {
			if (args.Length != 1) {
				Console.Error.WriteLine("usage: mono BveExample.exe <GraphicsConfig.xml>");
				return 1;
			}
			GraphicsConfig graphics = GraphicsConfig.LoadFromXml(args[0]);
			Console.WriteLine("Graphics: " + graphics.BackBufferWidth + "x" + graphics.BackBufferHeight + (graphics.Windowed ? ", windowed" : ", full screen"));
			graphics.SaveToXml();
			Console.WriteLine("Saved " + args[0]);

			Preferences preferences = Preferences.LoadFromXml();
			Console.WriteLine("Preferences: draw distance " + preferences.DrawDistance + ", hidden assistants: " + string.Join(", ", preferences.HiddenAssistants.ToArray()));
			preferences.SaveToXml();
			Console.WriteLine("Saved the preferences under " + preferences.ConfigDirectory);
			return 0;
		}
	}
}
