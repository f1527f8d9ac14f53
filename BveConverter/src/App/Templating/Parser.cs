/*
 * Parses template expressions into chains of named segments and expands $name(...) calls inside
 * text. SegmentList.Parse cuts each name at the first '(', '.', space or '='.
 * Segment.ParseArguments then splits that segment's argument text at ';' into a LineList.
 * ParenthesisScanner finds matching parentheses for both parsers and for TemplateEngine.Expand.
 * Expand fills $sub calls from the engine's 256 slot strings and $rnd calls from its single
 * Random.
 */
using System;
using System.Collections.Generic;

namespace App.Templating
{
	public class SegmentList : List<Segment>
	{
		char[] separators = new char[] { '(', '.', ' ', '=' };
		private TemplateEngine engine;
		private string source = String.Empty;

		public string Source
		{
			get { return source; }
		}

		public SegmentList(TemplateEngine engine)
		{
			this.engine = engine;
		}

		/// <summary>
		/// Segments are appended to whatever the list already holds. Worked trace: "Foo.Bar(1;2)"
		/// gives segment "foo", then "bar" with arguments "1" and "2".
		/// </summary>
		public void Parse(string text)
		{
			source = text;
			// Trailing spaces would leave nothing after the last segment's name or ')'.
			text = text.TrimEnd();

			// разбор входящей строки на сегменты
			Segment segment;
			int index;
			string rest;
			while (true)
			{
				index = text.IndexOfAny(separators);
				segment = new Segment(engine);

				if(index == -1)
				{
					segment.SegmentName = text.ToLower();
					Add(segment);
					return;
				}

				segment.SegmentName = text.Substring(0, index).ToLower();

				// получить операнды для определённых операторов, если они есть
				rest = text.Substring(index);
				// A dot keeps its following text, but for other separators the leading spaces are
				// dropped, so "a = 1" reaches the switch as "= 1" and "a (x)" as "(x)".
				if(rest.Substring(0, 1) != ".")
					rest = rest.TrimStart();
				switch(rest.Substring(0, 1))
				{
					case ".":
						Add(segment);
						text = rest.Substring(1).TrimStart();
						break;
					case "=":
						if(segment.SegmentName != String.Empty)
						{
							Add(segment);
							segment = new Segment(engine);
						}
						segment.SegmentName = "=";
						segment.ParseArguments(rest.Substring(1));
						Add(segment);
						return;
					case "(":
						int closing = ParenthesisScanner.FindClosingParenthesis(rest, 0);
						// With no matching ')', everything after '(' becomes the arguments.
						if(closing == -1)
						{
							segment.ParseArguments(rest.Substring(1));
							Add(segment);
							return;
						}
						segment.ParseArguments(rest.Substring(1, closing - 1));
						Add(segment);
						if(closing == rest.Length - 1)
							return;
						if(rest.Substring(closing + 1, 1) == ".")
							text = rest.Substring(closing + 2).TrimStart();
						else
							text = " " + rest.Substring(closing + 1);
						break;
					// A name followed by a space takes the rest as arguments: "move 1;2" gives
					// "move" with "1" and "2".
					default:
						segment.ParseArguments(rest);
						Add(segment);
						return;
				}

				continue;
			}
		}
	}
	public class Segment
	{
		private LineList arguments;
		private string name = "";
		private char[] delimiters = new char[] { ';', '(' };

		public string SegmentName
		{
			get { return name; }
			set { name = value; }
		}

		public Segment (TemplateEngine engine)
		{
			arguments = new LineList(engine);
		}

		/// <summary>
		/// Splits only at ';' outside parentheses: "1;f(2;3);4" gives "1", "f(2;3)" and "4". An
		/// unmatched '(' stops the scan and the remainder becomes the last argument.
		/// </summary>
		public void ParseArguments(string text)
		{
			int start = 0, position = 0;
			while(true)
			{
				position = text.IndexOfAny(delimiters, position);
				if(position == -1)
					break;

				if(text.Substring(position, 1) == "(")
				{
					int closing = ParenthesisScanner.FindClosingParenthesis(text, position);
					if(closing == -1)
						break;
					position = closing + 1;
					continue;
				}

				arguments.AddTrimmed(text.Substring(start, position - start));
				position++;
				start = position;
			}
			// The final piece is always added, so empty text still adds one argument.
			arguments.AddTrimmed(text.Substring(start, text.Length - start));
		}

		public LineList Arguments
		{
			get { return arguments; }
		}
	}
	public class TemplateEngine
	{
		public const int MaxSlots = 256;
		/// <summary>
		/// Slots start as null, and concatenating null adds nothing. An index outside 0 to 255
		/// throws.
		/// </summary>
		private string[] slotValues = new string[MaxSlots];
		// One generator for the engine: generators made in the same instant repeat each other.
		private Random random = new Random();

		public string[] SlotValues
		{
			get { return slotValues; }
		}

		public string Expand(string text)
		{
			string result = "";
			int position = 0;
			while(true)
			{
				int dollar = text.IndexOf("$", position);
				if(dollar < 0)
				{
					result += text.Substring(position);
					break;
				}

				int open = 0;
				int close = ParenthesisScanner.FindClosingParenthesis(text, dollar + 1, ref open);
				if(close >= 0)
				{
					Segment segment = new Segment(this);
					// The name is the text between '$' and the first '(', trimmed and lowercased,
					// so "$Rnd (1;5)" gives "rnd".
					segment.SegmentName = text.Substring(dollar + 1, open - dollar - 1).TrimEnd().ToLower();
					segment.ParseArguments(text.Substring(open + 1, close - open - 1));

					result += text.Substring(position, dollar - position);
					switch(segment.SegmentName)
					{
						case "sub":
							result += slotValues[Int32.Parse(segment.Arguments[0])];
							position = close + 1;
							break;

						case "rnd":
							int min = Int32.Parse(segment.Arguments[0]);
							int max = Int32.Parse(segment.Arguments[1]);
							// Random.Next excludes its upper bound, so $rnd(1;6) yields 1 to 6.
							int value = random.Next(min, max + 1);

							result += value.ToString();
							position = close + 1;
							break;

						case "chr":
							result += ((char)Int32.Parse(segment.Arguments[0])).ToString();
							position = close + 1;
							break;

						// An unknown name keeps the '$' and resumes just after it, so the call's
						// text is copied through unchanged.
						default:
							result += text.Substring(dollar, 1);
							position = dollar + 1;
							break;
					}
				}
				else
				{
					position = dollar + 1;
				}
			}

			return result;
		}
	}

	public class ParenthesisScanner
	{
		public ParenthesisScanner()
		{}

		public static int FindClosingParenthesis(string text, int start)
		{
			int open = 0;
			return FindClosingParenthesis(text, start, ref open);
		}
		/// <summary>
		/// Returns the index of the ')' that brings the depth back to zero, or -1. openIndex
		/// receives the outermost '(': for "a(b(c))" from 0, openIndex is 1 and the result is 6.
		/// </summary>
		public static int FindClosingParenthesis(string text, int start, ref int openIndex)
		{
			int position = start;
			int depth = 0;
			char[] parentheses = new char[] {')', '('};
			while(true)
			{
				position = text.IndexOfAny(parentheses, position);
				if(position == -1)
					return position;

				switch(text.Substring(position, 1))
				{
					case ")":
						depth--;
						break;

					case "(":
						if(depth == 0)
							openIndex = position;
						depth++;
						break;
				}

				if(depth == 0)
					break;

				position++;
			}
			return position;
		}
	}
}
