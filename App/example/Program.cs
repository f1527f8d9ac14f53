using System;
using System.Xml;
using App.Catalog;

namespace App.Example {
/// <summary>
/// Prints a catalog entry read from the XML file named on the command line, then the elapsed
/// time of a FrameTimer advanced for one simulated minute.
/// </summary>
public class Program {
	public static int Main(string[] args) {
		if (args.Length != 1) {
			Console.Error.WriteLine("usage: mono AppExample.exe <catalog.xml>");
			return 1;
		}
		XmlDocument document = new XmlDocument();
		document.Load(args[0]);
		CatalogEntry entry = CatalogEntry.FromXml(document.DocumentElement);
		Console.WriteLine("Title:   " + entry.Title);
		Console.WriteLine("Author:  " + entry.Author);
		Console.WriteLine("File:    " + entry.FilePath);
		Console.WriteLine("Route:   " + (entry.Route == null ? "(none)" : entry.Route.Title));
		Console.WriteLine("Vehicle: " + (entry.Vehicle == null ? "(none)" : entry.Vehicle.Title));

		FrameTimer timer = new FrameTimer();
		timer.Rate = 500;
		for (int i = 0; i < 120; i++) {
			timer.Advance();
		}
		Console.WriteLine("Elapsed: " + timer.FormatElapsed() + " (" + timer.TotalTicks + " ticks at rate " + timer.Rate + ")");
		return 0;
	}
}
}
