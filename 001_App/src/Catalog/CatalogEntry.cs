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

	/// <summary>
	/// Builds an entry from the child elements of a node, matching names case-insensitively;
	/// unknown names are ignored and a repeated name keeps the last value.
	/// </summary>
	public static CatalogEntry FromXml(XmlNode anRoot) {
		CatalogEntry loDF = new CatalogEntry();

		XmlNode loNode;
		foreach (XmlNode loNodeChild in anRoot.ChildNodes) {
			loNode = loNodeChild;
			switch (loNode.Name.ToLower()) {
				case "title":
					// FirstChild is null for an empty element, which throws here.
					loDF.Title = loNode.FirstChild.Value;
					break;
				case "author":
					loDF.Author = loNode.FirstChild.Value;
					break;
				case "image":
					loDF.ImageUrl = loNode.FirstChild.Value;
					break;
				case "comment":
					loDF.Comment = loNode.FirstChild.Value;
					break;
				case "file":
					loDF.FilePath = loNode.FirstChild.Value;
					break;
				case "route":
					// Route and vehicle are read recursively with the same rules.
					loDF.Route = FromXml(loNode);
					break;
				case "vehicle":
					loDF.Vehicle = FromXml(loNode);
					break;
			}
		}

		return loDF;
	}
}
}
