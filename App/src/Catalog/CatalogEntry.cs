/*
 * Builds a catalog record from an XML node by copying the text of known child elements into string
 * fields, and builds nested records for route and vehicle children.
 */
namespace App.Catalog {
using System;
using System.Xml;

public class CatalogEntry {
	public string FilePath = string.Empty;
	public string Title = string.Empty;
	public string ImageUrl = string.Empty;
	public string Author = string.Empty;
	public string Comment = string.Empty;
	public CatalogEntry Route = null;
	public CatalogEntry Vehicle = null;

	public CatalogEntry(string anPath)	{
		FilePath = anPath;
		Title = anPath;
	}

	public CatalogEntry(){
	}

	public static CatalogEntry FromXml(XmlNode anRoot) {
		CatalogEntry loEntry = new CatalogEntry();

		foreach (XmlNode loNode in anRoot.ChildNodes) {
			// Names are lowercased before matching, so case does not matter. Unknown children are
			// skipped, and a repeated element overwrites the earlier value.
			switch (loNode.Name.ToLower()) {
				case "title":
					// An empty element gives an empty string.
					loEntry.Title = loNode.InnerText;
					break;
				case "author":
					loEntry.Author = loNode.InnerText;
					break;
				case "image":
					loEntry.ImageUrl = loNode.InnerText;
					break;
				case "comment":
					loEntry.Comment = loNode.InnerText;
					break;
				case "file":
					loEntry.FilePath = loNode.InnerText;
					break;
				case "route":
					// Recursion parses the child's subtree the same way, so a route can itself
					// hold a vehicle.
					loEntry.Route = FromXml(loNode);
					break;
				case "vehicle":
					loEntry.Vehicle = FromXml(loNode);
					break;
			}
		}

		return loEntry;
	}
}
}
