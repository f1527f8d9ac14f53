/*
 * Stores each line trimmed and then template-expanded; reading past the end returns an empty
 * string.
 */
using System;
using System.Collections.Generic;

namespace App.Templating
{
	public class LineList : List<string>
	{
		TemplateEngine engine;
		public void AddTrimmed(string text)
		{
			Add(engine.Expand(text.Trim()));
		}
		/// <summary>
		/// Negative indices still reach the base indexer and throw.
		/// </summary>
		public new string this[int index] { get { return index >= Count ? string.Empty : base[index]; } }

		public LineList(TemplateEngine templateEngine) { engine = templateEngine; }

	}
}
