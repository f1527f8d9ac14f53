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
					// An empty element gives an empty string.
					loDF.Title = loNode.InnerText;
					break;
				case "author":
					loDF.Author = loNode.InnerText;
					break;
				case "image":
					loDF.ImageUrl = loNode.InnerText;
					break;
				case "comment":
					loDF.Comment = loNode.InnerText;
					break;
				case "file":
					loDF.FilePath = loNode.InnerText;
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
