/*
 * Turns an HTML template that holds embedded commands into finished HTML. The constructor wraps
 * and localizes the template. Each read of html or Parse then runs Process, a character scanner
 * that copies plain text and tags, evaluates self-closing commands through Evaluate and
 * CallFunction, and gathers named blocks for ProcessBlock. ProcessBlock renders tables, grids,
 * repeats and conditionals, and feeds their inner HTML back into Process. All data arrives through
 * the events, which fire during processing, so handlers must be attached before the output is
 * read. A Shared object carries paragraph counters across parsers, and uri caches the output in a
 * temporary file that Close removes.
 */
namespace TeltaZo.Pdf
{
	/// <summary>
	/// Dispose only deletes the temporary file made by uri. Clone gives a fresh parser over the
	/// same template, css and js.
	/// </summary>
	public class HtmlParser : System.IDisposable, ICloneable<HtmlParser>
	{
		private string template;
		private string tempFile;
		public double scale = 1d;
		/// <summary>
		/// Default font height passed to Formula for formula images; a single call can override it
		/// with a named argument.
		/// </summary>
		public float formulaFontHeight = 50F;
		/// <summary>
		/// Stylesheet text that Process inserts only when includeCss is true. Outside this assembly
		/// it can be set only through the constructor.
		/// </summary>
		public string css
		{
			get
			{
				return cssText;
			}
			internal set
			{
				cssText = value;
			}
		}
		private string cssText;
		/// <summary>
		/// Script text inserted next to css under the same condition and with the same access
		/// rules.
		/// </summary>
		public string js
		{
			get
			{
				return jsText;
			}
			internal set
			{
				jsText = value;
			}
		}
		private string jsText;
		/// <summary>
		/// Opaque object for handlers to read back from the sender. It is set only by the
		/// constructor and never read by the parser itself.
		/// </summary>
		public object customData => customDataValue;
		private readonly object customDataValue;
		/// <summary>
		/// Paragraph counters used by ParagraphNumber. When this is null, that function throws.
		/// </summary>
		private HtmlParser.Shared shared;
		/// <summary>
		/// Scale factors looked up through MathUti.ScaleValue by the three-argument rounding
		/// functions and by WriteValue. When this is null, every factor is 1.
		/// </summary>
		public System.Collections.Generic.Dictionary<object, double> vScale
		{
			get
			{
				return scaleValues;
			}
			set
			{
				scaleValues = value;
			}
		}
		private System.Collections.Generic.Dictionary<object, double> scaleValues;
		/// <summary>
		/// Used only by Clone, which fills the fields itself. This skips the wrapping and
		/// localization that the public constructors do.
		/// </summary>
		private HtmlParser()
		{
		}
		public HtmlParser(string html, string css = null, string js = null, object customData = null)
			: this(null, html, css, js, customData)
		{
		}
		/// <summary>
		/// Parsers built with the same Shared instance continue one paragraph numbering. The html
		/// argument must not be null, because Contains is called on it at once.
		/// </summary>
		public HtmlParser(HtmlParser.Shared shared, string html, string css = null, string js = null, object customData = null)
		{
			template = html;
			this.css = css;
			this.js = js;
			customDataValue = customData;
			this.shared = shared;
			// A template without the fixed marker gets the same fixed prefix and suffix that
			// Process uses around its error page.
			if (!template.Contains(BelleLio.AssemblySite.RebuildVector(25163)))
			{
				template = BelleLio.AssemblySite.RebuildVector(22408) + template + BelleLio.AssemblySite.RebuildVector(22483);
			}
			// Localization runs once, on the raw template, so any text it selects can still hold
			// commands that Process evaluates later.
			ApplyLocalization();
		}
		/// <summary>
		/// Backing delegates for the public events. Each one is null until a handler is attached,
		/// and the renderers check for null before raising them.
		/// </summary>
		private HtmlParser.VariableEvent variableHandler;
		private HtmlParser.TableEvent tableHandler;
		private HtmlParser.IfEvent ifHandler;
		private HtmlParser.RepeatEvent repeatHandler;
		private HtmlParser.InlineImageEvent inlineImageHandler;
		private HtmlParser.CommandEvent commandHandler;
		/// <summary>
		/// Static and shared by all instances; it only adds randomness to temporary file names.
		/// </summary>
		private static System.Random random = new System.Random();
		public void Dispose()
		{
			Close();
		}
		/// <summary>
		/// Safe to call more than once, because tempFile is cleared after deletion and the next
		/// call returns at once.
		/// </summary>
		public void Close()
		{
			if (StringUti.IsNull(tempFile))
			{
				return;
			}
			System.IO.File.Delete(tempFile);
			tempFile = null;
		}
		/// <summary>
		/// Writes the output to disk on first use and returns the cached path after that. Template
		/// or handler changes after the first read do not reach the file until Close clears it.
		/// </summary>
		public string uri
		{
			get
			{
				if (tempFile == null)
				{
					// The name joins the temp folder, a fixed prefix, the current tick count, a
					// random number (both in one fixed format) and a fixed extension, which keeps
					// names apart across instances.
					tempFile = System.IO.Path.GetTempPath() + BelleLio.AssemblySite.RebuildVector(22243) + System.DateTime.Now.Ticks.ToString(BelleLio.AssemblySite.RebuildVector(22250)) + random.Next().ToString(BelleLio.AssemblySite.RebuildVector(22250)) + BelleLio.AssemblySite.RebuildVector(21692);
					// Writes html, so css and js are included and every event fires once more
					// during this call.
					System.IO.File.WriteAllText(tempFile, html);
				}
				return BelleLio.AssemblySite.RebuildVector(22253) + tempFile;
			}
		}
		/// <summary>
		/// Every read reparses the whole template and raises all events again; nothing is cached
		/// except the file made by uri.
		/// </summary>
		public string html => Parse(true);
		public string Parse(bool includeCss = false)
		{
			return Process(template, includeCss);
		}
		/// <summary>
		/// Single pass over source with local state only, so recursive calls from the block
		/// renderers do not disturb the caller. Outside a block, characters go to output or, while
		/// inside a tag, to the tag buffer. After a named block opens, everything is collected
		/// until its matching close and handed whole to ProcessBlock. Any exception raised here,
		/// including ones escaping ProcessBlock, replaces the whole output with an error page.
		/// </summary>
		private string Process(string source, bool includeCss = false)
		{
			System.Text.StringBuilder output = new System.Text.StringBuilder();
			// Zero-based position of the current character, used only for the error message.
			int line = 0;
			int column = 0;
			bool inTag = false;
			bool inCommand = false;
			// Set and cleared by two fixed tags. While it is set, a line break inside a tag
			// flushes the tag as text instead of failing.
			bool allowMultiLine = false;
			System.Text.StringBuilder tag = new System.Text.StringBuilder();
			// Name of the open block, or null when scanning normally.
			string block = null;
			// Count of nested blocks that share the open block's name. For an if block holding
			// another if block, the inner opening raises this to 1, the first closing drops it to
			// 0, and only the second closing ends the outer block.
			int nesting = 0;
			// Last character added to a tag. A '/' just before '>' marks a self-closing command
			// rather than a block opening.
			char previous = '.';
			try
			{
				for (int i = 0; i < source.Length; i++)
				{
					char ch = source[i];
					// Inside a block, every character (including the opening tag already buffered)
					// accumulates in tag, so ProcessBlock receives the full block text with its
					// opening and closing tags.
					if (block != null)
					{
						if (ch == '\n')
						{
							line++;
							column = 0;
						}
						else
						{
							column++;
						}
						tag.Append(ch);
						// Only an opening of the same block name, matched ignoring case, counts as
						// nesting. Blocks of other names stay as content and are handled when the
						// inner HTML is processed again.
						if (ch == '<' && source.Length > i + block.Length + 2 && source[i + 1] == '$' && source.Substring(i + 2, block.Length).Equals(block, System.StringComparison.CurrentCultureIgnoreCase))
						{
							nesting++;
							continue;
						}
						// No closing tag for this block can be shorter than the name plus three
						// characters, so shorter buffers skip the suffix test.
						if (ch == '>' && tag.Length >= block.Length + 3)
						{
							string content = tag.ToString();
							if (content.EndsWith(BelleLio.AssemblySite.RebuildVector(22270) + block + BelleLio.AssemblySite.RebuildVector(10788), System.StringComparison.CurrentCultureIgnoreCase))
							{
								if (nesting > 0)
								{
									nesting--;
								}
								else
								{
									// Strips a delimited span from the block text, delimiters
									// included, before rendering.
									content = StringUti.RemoveBetween(content, BelleLio.AssemblySite.RebuildVector(22277), BelleLio.AssemblySite.RebuildVector(22286), true, true);
									previous = '.';
									tag.Clear();
									inCommand = false;
									inTag = false;
									// The block name is lowercased, so the renderer names in
									// ProcessBlock are matched without regard to case.
									output.Append(ProcessBlock(block.ToLower(), content));
									block = null;
								}
							}
						}
						continue;
					}
					// toTag says whether this character goes to the tag buffer or straight to
					// output. The switch may change it.
					bool toTag = inTag;
					switch (ch)
					{
					case '<':
						if (inTag)
						{
							// A '<' inside an unfinished tag is rejected; the message ends up on
							// the error page.
							throw new System.Exception(BelleLio.AssemblySite.RebuildVector(22293));
						}
						// HTML comments are consumed entirely and never reach the output, so
						// commands inside them are not evaluated.
						if (source[i + 1] == '!' && source[i + 2] == '-' && source[i + 3] == '-')
						{
							bool closed = false;
							while (i < source.Length && !closed)
							{
								column++;
								char c = source[i];
								if (c == '\n')
								{
									line++;
									column = 0;
								}
								else if (c == '-' && source[i + 1] == '-' && source[i + 2] == '>')
								{
									// the i++ below stops on '>', and the for loop steps past it
									i += 1;
									column += 3;
									closed = true;
								}
								i++;
							}
							continue;
						}
						// The '<' itself is buffered, so tag text always starts with it.
						inTag = true;
						toTag = true;
						break;
					// A '$' anywhere inside a tag turns that tag into a command or block opening.
					case '$':
						if (inTag)
						{
							inCommand = true;
						}
						break;
					case '>':
					{
						// The tag buffer does not yet hold this '>'.
						if (inCommand)
						{
							string content = tag.ToString();
							// A command tag not ending in '/' opens a block. Its name is the text
							// after the first two characters up to the first space, so an opening
							// tag needs at least one attribute or space.
							if (previous != '/')
							{
								int space = content.IndexOf(' ');
								tag.Append(ch);
								block = content.Substring(2, space - 2);
								continue;
							}
							// Drops the first two tag characters and the trailing '/', then
							// evaluates the rest. A null result appends nothing.
							output.Append(Evaluate(content.Substring(2, tag.Length - 3).Trim()));
							previous = '.';
							tag.Clear();
							inCommand = false;
							inTag = false;
							column++;
							continue;
						}
						// Ordinary tag. Its text lacks the closing '>', which the code after the
						// switch sends to output, so the fixed strings compared here carry no '>'
						// either.
						inTag = false;
						string text = tag.ToString();
						string lower = text.ToLower();
						if (lower == BelleLio.AssemblySite.RebuildVector(22326))
						{
							allowMultiLine = true;
						}
						else if (lower == BelleLio.AssemblySite.RebuildVector(22341))
						{
							allowMultiLine = false;
						}
						// When includeCss is set, css and js, each wrapped in fixed strings, are
						// written before the matching tag text, and only when they are non-empty.
						if (includeCss && lower == BelleLio.AssemblySite.RebuildVector(22358))
						{
							if (!StringUti.IsNull(css))
							{
								output.Append(BelleLio.AssemblySite.RebuildVector(20665) + css + BelleLio.AssemblySite.RebuildVector(20729));
							}
							if (!StringUti.IsNull(js))
							{
								output.Append(BelleLio.AssemblySite.RebuildVector(20513) + js + BelleLio.AssemblySite.RebuildVector(13339));
							}
						}
						output.Append(text);
						tag.Clear();
						toTag = false;
						break;
					}
					// A line break inside a tag fails unless allowMultiLine is set.
					case '\n':
						if (inTag)
						{
							if (!allowMultiLine)
							{
								throw new System.Exception(BelleLio.AssemblySite.RebuildVector(22371));
							}
							// The partial tag is copied to output as plain text and tag mode ends,
							// so the rest of that tag on the next line is treated as ordinary
							// text.
							inTag = false;
							output.Append(tag);
							tag.Clear();
							toTag = false;
						}
						line++;
						column = 0;
						break;
					}
					if (toTag)
					{
						tag.Append(ch);
					}
					else
					{
						output.Append(ch);
					}
					previous = ch;
					column++;
				}
			}
			catch (System.Exception ex)
			{
				output.Clear();
				output.Append(BelleLio.AssemblySite.RebuildVector(22408));
				output.Append(StringUti.EncodeHtml(ex.Message, true));
				output.Append(string.Format(BelleLio.AssemblySite.RebuildVector(22433), line + 1, column + 1));
				output.Append(BelleLio.AssemblySite.RebuildVector(22474));
				output.Append(BelleLio.AssemblySite.RebuildVector(22483));
			}
			return output.ToString();
		}
		/// <summary>
		/// Collects arguments of the form key=value. Keys are lowercased, an argument with more
		/// than one '=' is skipped, and a repeated key keeps its last value.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, string> ParseNamedArgs(System.Collections.Generic.List<string> args)
		{
			System.Collections.Generic.Dictionary<string, string> namedArgs = new System.Collections.Generic.Dictionary<string, string>();
			foreach (string item in args)
			{
				if (System.Linq.Enumerable.Contains<char>(item, '='))
				{
					string[] parts = item.Split(new char[1]
					{
						'='
					});
					if (parts.Length == 2)
					{
						namedArgs[parts[0].ToLower()] = parts[1];
					}
				}
			}
			return namedArgs;
		}
		/// <summary>
		/// Resolves one command expression to text. Literals come first, in this order: delimited
		/// string, integer, decimal, boolean. Anything else must be a function call whose arguments
		/// are evaluated recursively, innermost first, before CallFunction runs.
		/// </summary>
		private string Evaluate(string expression)
		{
			if (StringUti.IsNull(expression))
			{
				return null;
			}
			// The first and last characters are dropped and the text between is returned
			// unevaluated.
			if (expression.StartsWith(BelleLio.AssemblySite.RebuildVector(2347)) && expression.EndsWith(BelleLio.AssemblySite.RebuildVector(2347)))
			{
				return expression.Substring(1, expression.Length - 2);
			}
			// Integers come back in canonical form, so "007" becomes "7".
			if (int.TryParse(expression, out int value))
			{
				return value.ToString();
			}
			// Uses the USA culture with any number style, so the result does not depend on the
			// thread culture.
			if (decimal.TryParse(expression, System.Globalization.NumberStyles.Any, CultureUti.ciUSA, out decimal result))
			{
				return CultureUti.ToStringUSA(result, false);
			}
			// Booleans map to the same two fixed strings that the comparison functions return, so
			// those results can be passed on as arguments.
			if (bool.TryParse(expression, out bool boolean))
			{
				if (!boolean)
				{
					return BelleLio.AssemblySite.RebuildVector(2142);
				}
				return BelleLio.AssemblySite.RebuildVector(22512);
			}
			// The pattern must yield two groups: the function name and the raw argument text.
			System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(expression, BelleLio.AssemblySite.RebuildVector(22515));
			if (match.Groups.Count != 3)
			{
				throw new System.Exception(BelleLio.AssemblySite.RebuildVector(22550) + expression);
			}
			string name = match.Groups[1].Value;
			// The second pattern splits the argument text into single argument expressions, each
			// evaluated on its own.
			System.Text.RegularExpressions.MatchCollection matchCollection = System.Text.RegularExpressions.Regex.Matches(match.Groups[2].Value, BelleLio.AssemblySite.RebuildVector(22583));
			System.Collections.Generic.List<string> args = new System.Collections.Generic.List<string>();
			foreach (System.Text.RegularExpressions.Match item in matchCollection)
			{
				args.Add(Evaluate(item.Value));
			}
			return CallFunction(name, args);
		}
		/// <summary>
		/// Dispatches a function by exact, case-sensitive name to the built-ins, each of which
		/// checks its own argument count. Unknown names go to onCommand handlers, and the call
		/// fails if none sets a result.
		/// </summary>
		private string CallFunction(string name, System.Collections.Generic.List<string> args)
		{
			// Shared message for a wrong argument count, ending with the function name.
			string text = BelleLio.AssemblySite.RebuildVector(22702) + name;
			// Takes no arguments and returns pi in USA formatting.
			if (name == BelleLio.AssemblySite.RebuildVector(22783))
			{
				if (args.Count != 0)
				{
					throw new System.Exception(text);
				}
				return CultureUti.ToStringUSA(System.Math.PI);
			}
			// One or two arguments. The second turns HTML encoding on only when it equals the
			// fixed true string, so any other value leaves it off.
			if (name == BelleLio.AssemblySite.RebuildVector(22788))
			{
				if (args.Count < 1 || args.Count > 2)
				{
					throw new System.Exception(text);
				}
				return Variable(args[0], args.Count != 1 && args[1] == BelleLio.AssemblySite.RebuildVector(22512));
			}
			// Joins the already evaluated arguments with no separator; with no arguments it gives
			// an empty string.
			if (name == BelleLio.AssemblySite.RebuildVector(22839))
			{
				string joined = string.Empty;
				foreach (string item in args)
				{
					joined += item;
				}
				return joined;
			}
			if (name == BelleLio.AssemblySite.RebuildVector(22865))
			{
				if (args.Count != 1)
				{
					throw new System.Exception(text);
				}
				return CultureUti.Delocalize(args[0], true, true);
			}
			// The optional second argument is passed to InlineImage as its style text.
			if (name == BelleLio.AssemblySite.RebuildVector(22907))
			{
				if (args.Count < 1 || args.Count > 2)
				{
					throw new System.Exception(text);
				}
				return InlineImage(args[0], (args.Count >= 2) ? args[1] : null);
			}
			// With two arguments this rounds the value to the given number of decimals. With
			// three, the second names a scale factor in vScale, the value is multiplied by it, and
			// the decimal count is adjusted by MathUti.ScaleDecimals for that factor.
			if (name == BelleLio.AssemblySite.RebuildVector(22953))
			{
				switch (args.Count)
				{
				case 2:
					return Round(double.Parse(args[0], CultureUti.ciUSA), int.Parse(args[1]));
				case 3:
				{
					double factor = (vScale != null) ? MathUti.ScaleValue(args[1], vScale) : 1;
					int decimals = MathUti.ScaleDecimals(int.Parse(args[2]), factor, false);
					return Round(double.Parse(args[0], CultureUti.ciUSA) * factor, decimals);
				}
				default:
					throw new System.Exception(text);
				}
			}
			// Same argument forms as the rounding above, but the number is written through
			// RoundCulture instead of Round.
			if (name == BelleLio.AssemblySite.RebuildVector(22964))
			{
				switch (args.Count)
				{
				case 2:
					return RoundCulture(double.Parse(args[0], CultureUti.ciUSA), int.Parse(args[1]));
				case 3:
				{
					double factor = (vScale != null) ? MathUti.ScaleValue(args[1], vScale) : 1;
					int decimals = MathUti.ScaleDecimals(int.Parse(args[2]), factor, false);
					return RoundCulture(double.Parse(args[0], CultureUti.ciUSA) * factor, decimals);
				}
				default:
					throw new System.Exception(text);
				}
			}
			// String equality, case-sensitive, returning the fixed true or false string. A second
			// function name further down behaves the same way.
			if (name == BelleLio.AssemblySite.RebuildVector(22989))
			{
				if (args.Count != 2)
				{
					throw new System.Exception(text);
				}
				if (args[0] != args[1])
				{
					return BelleLio.AssemblySite.RebuildVector(2142);
				}
				return BelleLio.AssemblySite.RebuildVector(22512);
			}
			// Negation. A non-numeric argument reads as 0 and so gives the true string; any
			// nonzero integer gives the false string.
			if (name == BelleLio.AssemblySite.RebuildVector(23016))
			{
				if (args.Count != 1)
				{
					throw new System.Exception(text);
				}
				if (StringUti.ToInt(args[0], 0) != 0)
				{
					return BelleLio.AssemblySite.RebuildVector(2142);
				}
				return BelleLio.AssemblySite.RebuildVector(22512);
			}
			// The argument must parse in the USA culture; ToCulture decides the output format.
			if (name == BelleLio.AssemblySite.RebuildVector(23037))
			{
				if (args.Count != 1)
				{
					throw new System.Exception(text);
				}
				return ToCulture(double.Parse(args[0], CultureUti.ciUSA));
			}
			if (name == BelleLio.AssemblySite.RebuildVector(23075))
			{
				if (args.Count < 1 || args.Count > 2)
				{
					throw new System.Exception(text);
				}
				return FormulaImage(args);
			}
			if (name == BelleLio.AssemblySite.RebuildVector(23056))
			{
				if (args.Count != 1)
				{
					throw new System.Exception(text);
				}
				return ParagraphNumber(args);
			}
			if (name == BelleLio.AssemblySite.RebuildVector(23023))
			{
				return Sum(args);
			}
			if (name == BelleLio.AssemblySite.RebuildVector(22805))
			{
				return Subtract(args);
			}
			// Negates its single argument.
			if (name == BelleLio.AssemblySite.RebuildVector(22886))
			{
				if (args.Count != 1)
				{
					throw new System.Exception(text);
				}
				return Opposite(args);
			}
			if (name == BelleLio.AssemblySite.RebuildVector(22822))
			{
				return Multiply(args);
			}
			if (name == BelleLio.AssemblySite.RebuildVector(22852))
			{
				return Divide(args);
			}
			if (name == BelleLio.AssemblySite.RebuildVector(23030))
			{
				if (args.Count != 2)
				{
					throw new System.Exception(text);
				}
				return Power(args);
			}
			if (name == BelleLio.AssemblySite.RebuildVector(22930))
			{
				if (args.Count != 2)
				{
					throw new System.Exception(text);
				}
				if (args[0] != args[1])
				{
					return BelleLio.AssemblySite.RebuildVector(2142);
				}
				return BelleLio.AssemblySite.RebuildVector(22512);
			}
			// Handlers see the name and the evaluated arguments. The result left after all
			// subscribed handlers have run is returned, and a null result falls through to the
			// error.
			if (commandHandler != null)
			{
				HtmlParser.CommandArgs commandArgs = new HtmlParser.CommandArgs();
				commandArgs.command = name;
				commandArgs.args = args;
				commandArgs.result = null;
				commandHandler(this, commandArgs);
				if (commandArgs.result != null)
				{
					return commandArgs.result;
				}
			}
			throw new System.Exception(BelleLio.AssemblySite.RebuildVector(10803) + name);
		}
		/// <summary>
		/// Virtual so a subclass can change the format. The base writes value with the given
		/// decimals in the USA culture.
		/// </summary>
		public virtual string Round(double value, int decimals)
		{
			return CultureUti.ToStringUSA(value, decimals);
		}
		/// <summary>
		/// Like Round, but formatted in the current culture through CultureUti.
		/// </summary>
		public virtual string RoundCulture(double value, int decimals)
		{
			return CultureUti.ToString(value, decimals);
		}
		/// <summary>
		/// Uses double.ToString with no format, so the output follows the current thread culture.
		/// </summary>
		public virtual string ToCulture(double value)
		{
			return value.ToString();
		}
		/// <summary>
		/// Without a handler, and when no handler supplies a value, the name comes back with a
		/// fixed suffix (and, without a handler, a fixed prefix) so a missing variable shows in the
		/// output.
		/// </summary>
		public virtual string Variable(string name, bool toHtml)
		{
			if (variableHandler == null)
			{
				return BelleLio.AssemblySite.RebuildVector(23090) + name + BelleLio.AssemblySite.RebuildVector(15524);
			}
			HtmlParser.VariableArgs variableArgs = new HtmlParser.VariableArgs();
			variableArgs.name = name;
			variableHandler(this, variableArgs);
			if (variableArgs.value == null)
			{
				return name + BelleLio.AssemblySite.RebuildVector(15524);
			}
			// Encoding happens only on request; by default the handler's text is inserted raw.
			if (toHtml)
			{
				return StringUti.ToHtml(variableArgs.value, true);
			}
			return variableArgs.value;
		}
		/// <summary>
		/// Builds embedded image markup for a picture supplied by onInlineImage. Style text is
		/// split on ';'. Entries with two fixed prefixes are captured, and an entry with a third
		/// prefix replaces the default value of a with what follows its first ':'.
		/// </summary>
		public virtual string InlineImage(string name, string style)
		{
			if (inlineImageHandler == null)
			{
				return BelleLio.AssemblySite.RebuildVector(23109) + name + BelleLio.AssemblySite.RebuildVector(15524);
			}
			string a = BelleLio.AssemblySite.RebuildVector(23122);
			string text = string.Empty;
			string text2 = string.Empty;
			if (style != null)
			{
				string[] array = style.Split(new char[1]
				{
					';'
				});
				foreach (string value in array)
				{
					string entry = value.Trim();
					if (entry.StartsWith(BelleLio.AssemblySite.RebuildVector(23135)))
					{
						text = entry;
					}
					else if (entry.StartsWith(BelleLio.AssemblySite.RebuildVector(23148)))
					{
						text2 = entry;
					}
					else if (entry.StartsWith(BelleLio.AssemblySite.RebuildVector(23163)))
					{
						a = StringUti.SplitFirst(entry, ':')[1];
					}
				}
			}
			// The handler runs after style parsing, and a null image gives the name with the fixed
			// suffix instead of markup.
			HtmlParser.InlineImageArgs inlineImageArgs = new HtmlParser.InlineImageArgs();
			inlineImageArgs.name = name;
			inlineImageHandler(this, inlineImageArgs);
			if (inlineImageArgs.value == null)
			{
				return name + BelleLio.AssemblySite.RebuildVector(15524);
			}
			string imageHtml;
			// Unless both captured style entries are present, a simple image is written. PNG
			// sources stay PNG and all other formats are re-encoded as JPEG at 0.95 quality, with
			// the whole style text added as an attribute when it is non-empty.
			if (StringUti.IsNull(text) || StringUti.IsNull(text2))
			{
				imageHtml = ((!inlineImageArgs.value.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Png)) ? (BelleLio.AssemblySite.RebuildVector(23241) + ImageUti.EncodeBase64(inlineImageArgs.value, System.Drawing.Imaging.ImageFormat.Jpeg, 0.95) + BelleLio.AssemblySite.RebuildVector(2347)) : (BelleLio.AssemblySite.RebuildVector(23176) + ImageUti.EncodeBase64(inlineImageArgs.value, System.Drawing.Imaging.ImageFormat.Png, 0.95) + BelleLio.AssemblySite.RebuildVector(2347)));
				if (!StringUti.IsNull(style))
				{
					imageHtml = imageHtml + BelleLio.AssemblySite.RebuildVector(23308) + style + BelleLio.AssemblySite.RebuildVector(2347);
				}
				imageHtml += BelleLio.AssemblySite.RebuildVector(13509);
			}
			else
			{
				// With both captured entries present, a different fixed layout is used that embeds
				// the image as PNG and inserts the full style and the value of a.
				imageHtml = BelleLio.AssemblySite.RebuildVector(23325) + style + BelleLio.AssemblySite.RebuildVector(23350) + ImageUti.EncodeBase64(inlineImageArgs.value, System.Drawing.Imaging.ImageFormat.Png, 0.95) + BelleLio.AssemblySite.RebuildVector(23482) + a + BelleLio.AssemblySite.RebuildVector(23632);
			}
			// The parser disposes the supplied image unless the handler kept ownership through
			// notDispose.
			if (!inlineImageArgs.notDispose)
			{
				inlineImageArgs.value.Dispose();
			}
			return imageHtml;
		}
		/// <summary>
		/// Renders a formula to a PNG and embeds it. The first argument is always the formula
		/// source. Any named argument switches to named mode, where two fixed keys give the
		/// optional text and the font height (parsed in the USA culture). Otherwise a second
		/// positional argument supplies the text.
		/// </summary>
		private string FormulaImage(System.Collections.Generic.List<string> args)
		{
			// A formula that itself contains exactly one '=' also counts as a named argument,
			// which selects the named mode.
			System.Collections.Generic.Dictionary<string, string> namedArgs = ParseNamedArgs(args);
			string text = null;
			float fontHeightPt = formulaFontHeight;
			if (namedArgs.Count > 0)
			{
				if (namedArgs.ContainsKey(BelleLio.AssemblySite.RebuildVector(23651)))
				{
					text = namedArgs[BelleLio.AssemblySite.RebuildVector(23651)];
				}
				if (namedArgs.ContainsKey(BelleLio.AssemblySite.RebuildVector(23662)))
				{
					fontHeightPt = float.Parse(namedArgs[BelleLio.AssemblySite.RebuildVector(23662)], CultureUti.ciUSA);
				}
			}
			else
			{
				text = ((args.Count >= 2) ? args[1] : null);
			}
			// Both the formula and its bitmap are disposed once the markup string is built.
			using (Formula formula = new Formula(args[0], BelleLio.AssemblySite.RebuildVector(23679), fontHeightPt))
			{
				using (System.Drawing.Bitmap bitmap = formula.bmp)
				{
					string imageHtml = BelleLio.AssemblySite.RebuildVector(23176) + ImageUti.EncodeBase64(bitmap) + BelleLio.AssemblySite.RebuildVector(2347);
					if (!StringUti.IsNull(text))
					{
						imageHtml = imageHtml + BelleLio.AssemblySite.RebuildVector(23308) + text + BelleLio.AssemblySite.RebuildVector(2347);
					}
					imageHtml += BelleLio.AssemblySite.RebuildVector(13509);
					return imageHtml;
				}
			}
		}
		/// <summary>
		/// Multi-level paragraph numbering kept in shared.counters, one counter per level. The
		/// argument is the one-based level, from 1 to 10. Deeper counters are cut off, missing
		/// parents are filled with 1, and then the level is started at 1 or incremented. From
		/// [2,3], level 2 gives [2,4]. Level 1 then gives [3], and level 3 gives [3,1,1]. Levels
		/// are joined with a fixed separator.
		/// </summary>
		private string ParagraphNumber(System.Collections.Generic.List<string> args)
		{
			if (shared == null)
			{
				throw new System.Exception(BelleLio.AssemblySite.RebuildVector(23690));
			}
			// A non-numeric argument reads as 0, becomes level -1, and is rejected.
			int level = StringUti.ToInt(args[0], 0) - 1;
			if (level < 0 || level >= 10)
			{
				throw new System.Exception(BelleLio.AssemblySite.RebuildVector(23727));
			}
			if (shared.counters == null)
			{
				shared.counters = new System.Collections.Generic.List<int>();
			}
			// Returning to a higher level drops all deeper counters, so the next deeper call
			// restarts at 1.
			while (shared.counters.Count > level + 1)
			{
				shared.counters.RemoveAt(shared.counters.Count - 1);
			}
			while (shared.counters.Count < level)
			{
				shared.counters.Add(1);
			}
			if (shared.counters.Count == level)
			{
				shared.counters.Add(1);
			}
			else
			{
				shared.counters[level]++;
			}
			string text = string.Empty;
			foreach (int item in shared.counters)
			{
				if (text.Length > 0)
				{
					text += BelleLio.AssemblySite.RebuildVector(57);
				}
				text += item;
			}
			return text;
		}
		/// <summary>
		/// With no arguments the sum is 0.
		/// </summary>
		private string Sum(System.Collections.Generic.List<string> args)
		{
			double sum = 0.0;
			foreach (string item in args)
			{
				sum += StringUti.ToDoubleUSA(item, 0.0);
			}
			return CultureUti.ToStringUSA(sum);
		}
		/// <summary>
		/// Only the first two arguments are read, and extra ones are ignored.
		/// </summary>
		private string Subtract(System.Collections.Generic.List<string> args)
		{
			return CultureUti.ToStringUSA(StringUti.ToDoubleUSA(args[0], 0.0) - StringUti.ToDoubleUSA(args[1], 0.0));
		}
		private string Opposite(System.Collections.Generic.List<string> args)
		{
			return CultureUti.ToStringUSA(-StringUti.ToDoubleUSA(args[0], 0.0));
		}
		/// <summary>
		/// With no arguments the product is 1.
		/// </summary>
		private string Multiply(System.Collections.Generic.List<string> args)
		{
			double product = 1.0;
			foreach (string item in args)
			{
				product *= StringUti.ToDoubleUSA(item, 0.0);
			}
			return CultureUti.ToStringUSA(product);
		}
		/// <summary>
		/// Double division, so a zero divisor gives infinity or NaN rather than an exception.
		/// </summary>
		private string Divide(System.Collections.Generic.List<string> args)
		{
			return CultureUti.ToStringUSA(StringUti.ToDoubleUSA(args[0], 0.0) / StringUti.ToDoubleUSA(args[1], 0.0));
		}
		private string Power(System.Collections.Generic.List<string> args)
		{
			return CultureUti.ToStringUSA(System.Math.Pow(StringUti.ToDoubleUSA(args[0], 0.0), StringUti.ToDoubleUSA(args[1], 0.0)));
		}
		/// <summary>
		/// Same as html: a full reparse that fires all events.
		/// </summary>
		public override string ToString()
		{
			return html;
		}
		/// <summary>
		/// Block names that match no renderer pass their text through unchanged, opening and
		/// closing tags included.
		/// </summary>
		private string ProcessBlock(string name, string content)
		{
			if (name == BelleLio.AssemblySite.RebuildVector(23758))
			{
				return TableBlock(content);
			}
			if (name == BelleLio.AssemblySite.RebuildVector(23771))
			{
				return GridBlock(content);
			}
			if (name == BelleLio.AssemblySite.RebuildVector(23784))
			{
				return RepeatBlock(content);
			}
			if (name == BelleLio.AssemblySite.RebuildVector(23797))
			{
				return IfBlock(content);
			}
			return content;
		}
		/// <summary>
		/// The copy has no event handlers, customData, shared counters or vScale, and shares no
		/// temporary file. The template is copied already wrapped and localized.
		/// </summary>
		public HtmlParser Clone()
		{
			return new HtmlParser
			{
				template = template,
				css = css,
				js = js
			};
		}
		public event HtmlParser.VariableEvent onVariable
		{
			add
			{
				variableHandler += value;
			}
			remove
			{
				variableHandler -= value;
			}
		}
		/// <summary>
		/// Replaces each localization element in the template with the inner XML of its child for
		/// the current two-letter language, or else its fallback child. Elements with neither are
		/// left as they are. Each match must be well-formed XML, since LoadXml throws otherwise,
		/// and that exception leaves the constructor.
		/// </summary>
		private void ApplyLocalization()
		{
			if (StringUti.IsNull(template))
			{
				return;
			}
			System.Text.RegularExpressions.MatchCollection matchCollection = System.Text.RegularExpressions.Regex.Matches(template, BelleLio.AssemblySite.RebuildVector(23802), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			if (matchCollection == null)
			{
				return;
			}
			// Walking matches from last to first keeps the stored Index of earlier matches valid
			// while later ones are replaced with text of another length.
			for (int i = matchCollection.Count - 1; i >= 0; i--)
			{
				System.Text.RegularExpressions.Match match = matchCollection[i];
				System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
				// With no resolver, external entities and DTDs named in the fragment are not
				// loaded.
				xmlDocument.XmlResolver = null;
				xmlDocument.LoadXml(match.Value);
				System.Xml.XmlNode fallback = null;
				System.Xml.XmlNode selected = null;
				// The first child named for the current language wins at once. If there are
				// several fallback children, the last one seen before a language match is kept.
				foreach (System.Xml.XmlNode node in xmlDocument.ChildNodes[0].ChildNodes)
				{
					if (node.Name.Equals(CultureUti.TwoLetterISOLanguageName, System.StringComparison.CurrentCultureIgnoreCase))
					{
						selected = node;
						break;
					}
					if (node.Name.Equals(BelleLio.AssemblySite.RebuildVector(23875), System.StringComparison.CurrentCultureIgnoreCase))
					{
						fallback = node;
					}
				}
				selected = (selected ?? fallback);
				if (selected != null)
				{
					template = StringUti.ReplaceAt(template, match.Index, match.Length, selected.InnerXml);
				}
			}
		}
		/// <summary>
		/// Adds a column only for tags with the column name. Its header and sub-header are
		/// processed into HTML here, and its cell tag is kept for rendering. A column without a
		/// header is dropped.
		/// </summary>
		private void AddColumn(HtmlTag tag, System.Collections.Generic.List<HtmlParser.Column> columns)
		{
			if (tag == null || !tag.name.Equals(BelleLio.AssemblySite.RebuildVector(23880), System.StringComparison.CurrentCultureIgnoreCase))
			{
				return;
			}
			HtmlParser.Column column = new HtmlParser.Column();
			column.name = tag.name;
			column.attributes = tag.attributes;
			foreach (HtmlElement item in tag)
			{
				HtmlTag htmlTag = item as HtmlTag;
				if (htmlTag == null)
				{
					continue;
				}
				if (htmlTag.name.Equals(BelleLio.AssemblySite.RebuildVector(23887), System.StringComparison.CurrentCultureIgnoreCase))
				{
					column.header = htmlTag;
					column.headerHtml = Process(htmlTag.innerHtml, false);
				}
				else if (htmlTag.name.Equals(BelleLio.AssemblySite.RebuildVector(23898), System.StringComparison.CurrentCultureIgnoreCase))
				{
					column.subHeader = htmlTag;
					column.subHeaderHtml = Process(htmlTag.innerHtml, false);
				}
				else if (htmlTag.name.Equals(BelleLio.AssemblySite.RebuildVector(23911), System.StringComparison.CurrentCultureIgnoreCase))
				{
					column.cell = htmlTag;
				}
			}
			if (column.header != null)
			{
				columns.Add(column);
			}
		}
		/// <summary>
		/// Renders a table block whose rows come from onTable, in transposed form. Each column is
		/// written as one output line holding its header, an optional sub-header and one cell per
		/// data row, and the data is cut into pages of pageRows rows with fixed separators between
		/// pages. Without a handler or a name attribute, a fixed message is returned instead.
		/// </summary>
		private string TableBlock(string content)
		{
			HtmlParser.TableContext context = default(HtmlParser.TableContext);
			context.parser = this;
			if (tableHandler == null)
			{
				return BelleLio.AssemblySite.RebuildVector(23922);
			}
			// Only the first element of the block text is used as the table tag.
			HtmlTag table = System.Linq.Enumerable.First(new HtmlDocument(content)) as HtmlTag;
			context.columns = new System.Collections.Generic.List<HtmlParser.Column>();
			// CollectColumns expands any condition wrappers, so hidden columns never reach the
			// layout.
			foreach (HtmlElement item in table)
			{
				CollectColumns(item as HtmlTag, ref context);
			}
			string name = string.Empty;
			// Ten rows per page unless an attribute sets otherwise; int.Parse throws on a
			// non-numeric value.
			int pageRows = 10;
			int cellWidth = 0;
			bool hasSubHeader = false;
			foreach (HtmlParser.Column column in context.columns)
			{
				if (column.subHeader != null)
				{
					hasSubHeader = true;
				}
			}
			// Keys are compared lowercased, so attribute names are matched without regard to case.
			foreach (System.Collections.Generic.KeyValuePair<string, string> attribute in table.attributes)
			{
				string key = attribute.Key.ToLower();
				if (key == BelleLio.AssemblySite.RebuildVector(23981))
				{
					pageRows = int.Parse(attribute.Value);
				}
				else if (key == BelleLio.AssemblySite.RebuildVector(24002))
				{
					cellWidth = int.Parse(attribute.Value);
				}
				else if (key == BelleLio.AssemblySite.RebuildVector(14450))
				{
					name = attribute.Value;
				}
			}
			if (StringUti.IsNull(name))
			{
				return BelleLio.AssemblySite.RebuildVector(24031);
			}
			HtmlParser.TableArgs tableArgs = new HtmlParser.TableArgs();
			tableArgs.name = name;
			tableArgs.vParams = table.attributes;
			// The handler gets the table name and every attribute of the table tag, including the
			// control attributes.
			tableHandler(this, tableArgs);
			// A table with no rows produces nothing, not even an empty frame.
			if (tableArgs.rows.Count == 0)
			{
				return string.Empty;
			}
			System.Text.StringBuilder output = new System.Text.StringBuilder();
			output.Append(BelleLio.AssemblySite.RebuildVector(24086));
			// The three control attributes are consumed here, and all others are copied onto the
			// output tag.
			foreach (System.Collections.Generic.KeyValuePair<string, string> attribute in table.attributes)
			{
				string key = attribute.Key.ToLower();
				if (!(key == BelleLio.AssemblySite.RebuildVector(14450)) && !(key == BelleLio.AssemblySite.RebuildVector(23981)) && !(key == BelleLio.AssemblySite.RebuildVector(24002)))
				{
					output.Append(BelleLio.AssemblySite.RebuildVector(54) + attribute.Key + BelleLio.AssemblySite.RebuildVector(13543) + attribute.Value + BelleLio.AssemblySite.RebuildVector(13548));
				}
			}
			output.Append(BelleLio.AssemblySite.RebuildVector(10788));
			for (int i = 0; i < tableArgs.rows.Count; i += pageRows)
			{
				// Cells covered by a spanning column: the rows on this page plus one when any
				// column has a sub-header. With 25 rows, pageRows 10 and a sub-header, the pages
				// hold 10, 10 and 5 rows and spanRows is 11, 11 and 6.
				int spanRows = System.Math.Min(pageRows, tableArgs.rows.Count - i) + (hasSubHeader ? 1 : 0);
				if (i > 0)
				{
					output.Append(BelleLio.AssemblySite.RebuildVector(24099));
					output.Append(BelleLio.AssemblySite.RebuildVector(24144));
					output.Append(BelleLio.AssemblySite.RebuildVector(24163));
				}
				// Only the first column that has a cell gets the extra leading class on a page;
				// columns without a cell get their own class and the last column always gets a
				// closing class.
				bool first = true;
				for (int j = 0; j < context.columns.Count; j++)
				{
					HtmlParser.Column column = context.columns[j];
					output.Append(BelleLio.AssemblySite.RebuildVector(24174));
					string cssClass = column.attributes.ContainsKey(BelleLio.AssemblySite.RebuildVector(24181)) ? column.attributes[BelleLio.AssemblySite.RebuildVector(24181)] : null;
					if (column.cell == null)
					{
						cssClass = StringUti.Append(cssClass, BelleLio.AssemblySite.RebuildVector(24192), BelleLio.AssemblySite.RebuildVector(54));
					}
					else if (first)
					{
						cssClass = StringUti.Append(cssClass, BelleLio.AssemblySite.RebuildVector(24203), BelleLio.AssemblySite.RebuildVector(54));
						first = false;
					}
					if (j == context.columns.Count - 1)
					{
						cssClass = StringUti.Append(cssClass, BelleLio.AssemblySite.RebuildVector(24214), BelleLio.AssemblySite.RebuildVector(54));
					}
					if (!StringUti.IsNull(cssClass))
					{
						output.Append(BelleLio.AssemblySite.RebuildVector(24223) + cssClass + BelleLio.AssemblySite.RebuildVector(2347));
					}
					output.Append(BelleLio.AssemblySite.RebuildVector(10788));
					output.Append(BelleLio.AssemblySite.RebuildVector(24240));
					if (column.header.attributes.ContainsKey(BelleLio.AssemblySite.RebuildVector(24181)))
					{
						output.Append(BelleLio.AssemblySite.RebuildVector(54) + column.header.attributes[BelleLio.AssemblySite.RebuildVector(24181)]);
					}
					output.Append(BelleLio.AssemblySite.RebuildVector(2347));
					// A spanning header reaches one step further than spanRows so it also covers
					// the sub-header slot, which spanning columns skip.
					if (column.IsSpanning)
					{
						output.Append(BelleLio.AssemblySite.RebuildVector(24275) + (spanRows + 1) + BelleLio.AssemblySite.RebuildVector(2347));
					}
					output.Append(BelleLio.AssemblySite.RebuildVector(10788));
					output.Append(column.headerHtml);
					output.Append(BelleLio.AssemblySite.RebuildVector(24296));
					if (hasSubHeader && !column.IsSpanning)
					{
						output.Append(BelleLio.AssemblySite.RebuildVector(24307));
						if (column.subHeader != null && column.subHeader.attributes.ContainsKey(BelleLio.AssemblySite.RebuildVector(24181)))
						{
							output.Append(BelleLio.AssemblySite.RebuildVector(54) + column.subHeader.attributes[BelleLio.AssemblySite.RebuildVector(24181)]);
						}
						output.Append(BelleLio.AssemblySite.RebuildVector(24342));
						if (column.subHeader == null)
						{
							output.Append(BelleLio.AssemblySite.RebuildVector(24347));
						}
						else
						{
							output.Append(column.subHeaderHtml);
						}
						output.Append(BelleLio.AssemblySite.RebuildVector(24296));
					}
					// Columns without a cell, which always count as spanning, write only their
					// header.
					if (column.cell != null)
					{
						for (int k = 0; k < pageRows && i + k < tableArgs.rows.Count; k++)
						{
							HtmlParser.TableArgs.Row row = tableArgs.rows[k + i];
							// Every cell tag must carry the field attribute; a missing one throws
							// from the dictionary lookup.
							string field = column.cell.attributes[BelleLio.AssemblySite.RebuildVector(14450)];
							output.Append(BelleLio.AssemblySite.RebuildVector(24360));
							if (column.cell.attributes.ContainsKey(BelleLio.AssemblySite.RebuildVector(24181)))
							{
								output.Append(BelleLio.AssemblySite.RebuildVector(24223) + column.cell.attributes[BelleLio.AssemblySite.RebuildVector(24181)] + BelleLio.AssemblySite.RebuildVector(2347));
							}
							if (cellWidth > 0)
							{
								output.Append(BelleLio.AssemblySite.RebuildVector(24367) + cellWidth + BelleLio.AssemblySite.RebuildVector(24404));
							}
							if (column.IsSpanning)
							{
								output.Append(BelleLio.AssemblySite.RebuildVector(24275) + spanRows + BelleLio.AssemblySite.RebuildVector(2347));
							}
							output.Append(BelleLio.AssemblySite.RebuildVector(10788));
							WriteValue(row[field], column.cell.attributes, output);
							output.Append(BelleLio.AssemblySite.RebuildVector(24296));
							// A spanning column with a cell shows only the first row of the page,
							// stretched across the whole page.
							if (column.IsSpanning)
							{
								break;
							}
						}
					}
					output.Append(BelleLio.AssemblySite.RebuildVector(24163));
				}
			}
			output.Append(BelleLio.AssemblySite.RebuildVector(24413));
			return output.ToString();
		}
		/// <summary>
		/// Grid version of AddColumn. It reads width and merge from the cell tag and keeps the
		/// column only when it has a cell, so columns without a header are allowed. The table
		/// argument is not used.
		/// </summary>
		private void AddGridColumn(HtmlTag table, HtmlTag columnTag, System.Collections.Generic.List<HtmlParser.Column> columns)
		{
			HtmlParser.Column column = new HtmlParser.Column();
			column.name = columnTag.name;
			column.attributes = columnTag.attributes;
			foreach (HtmlElement item in columnTag)
			{
				HtmlTag htmlTag = item as HtmlTag;
				if (htmlTag == null)
				{
					continue;
				}
				if (htmlTag.name.Equals(BelleLio.AssemblySite.RebuildVector(23887), System.StringComparison.CurrentCultureIgnoreCase))
				{
					column.header = htmlTag;
					column.headerHtml = Process(htmlTag.innerHtml, false);
				}
				else if (htmlTag.name.Equals(BelleLio.AssemblySite.RebuildVector(23911), System.StringComparison.CurrentCultureIgnoreCase))
				{
					column.cell = htmlTag;
					foreach (System.Collections.Generic.KeyValuePair<string, string> attribute in htmlTag.attributes)
					{
						string key = attribute.Key.ToLower();
						if (key == BelleLio.AssemblySite.RebuildVector(24430))
						{
							column.width = int.Parse(attribute.Value);
						}
						else if (key == BelleLio.AssemblySite.RebuildVector(24441))
						{
							column.merge = bool.Parse(attribute.Value);
						}
					}
				}
			}
			if (column.cell != null)
			{
				columns.Add(column);
			}
		}
		/// <summary>
		/// Renders a grid block as a normal table fed by onTable. It supports header rows with
		/// spans, a group heading whenever a grouping field changes, vertical merging of equal
		/// consecutive values in merge columns, and page breaks that repeat the header. Items are
		/// built first, merges are resolved over them, and then the pages are written.
		/// </summary>
		private string GridBlock(string content)
		{
			if (tableHandler == null)
			{
				return BelleLio.AssemblySite.RebuildVector(23922);
			}
			HtmlTag table = System.Linq.Enumerable.First(new HtmlDocument(content)) as HtmlTag;
			System.Collections.Generic.List<HtmlParser.Column> columns = new System.Collections.Generic.List<HtmlParser.Column>();
			System.Collections.Generic.List<HtmlParser.HeaderRow> headerRows = new System.Collections.Generic.List<HtmlParser.HeaderRow>();
			foreach (HtmlElement item in table)
			{
				HtmlTag tag = item as HtmlTag;
				if (tag == null)
				{
					continue;
				}
				string tagName = tag.name.ToLower();
				// A condition wrapper adds the column tags directly inside it only when its
				// condition holds. Unlike CollectColumns, it does not look further down.
				if (tagName == BelleLio.AssemblySite.RebuildVector(24452))
				{
					if (!IsConditionTrue(tag))
					{
						continue;
					}
					foreach (HtmlElement child in tag.children)
					{
						if (child is HtmlTag childTag && childTag.name.ToLower() == BelleLio.AssemblySite.RebuildVector(23880))
						{
							AddGridColumn(table, childTag, columns);
						}
					}
				}
				else if (tagName == BelleLio.AssemblySite.RebuildVector(23880))
				{
					AddGridColumn(table, tag, columns);
				}
				else if (tagName == BelleLio.AssemblySite.RebuildVector(24459))
				{
					HtmlParser.HeaderRow headerRow = new HtmlParser.HeaderRow();
					foreach (HtmlElement child in tag)
					{
						HtmlTag childTag = child as HtmlTag;
						if (childTag == null)
						{
							continue;
						}
						string childName = childTag.name.ToLower();
						if (childName == BelleLio.AssemblySite.RebuildVector(23887))
						{
							headerRow.cells.Add(childTag);
							headerRow.cellHtml.Add(Process(childTag.innerHtml, false));
							headerRow.spans.Add(HtmlParser.HeaderRow.GetSpan(childTag));
						}
						else if (childName == BelleLio.AssemblySite.RebuildVector(18890) || childName == BelleLio.AssemblySite.RebuildVector(24468))
						{
							headerRow.caption = Process(childTag.innerHtml, false);
						}
					}
					if (headerRow.cells.Count > 0 || !StringUti.IsNull(headerRow.caption))
					{
						headerRows.Add(headerRow);
					}
				}
			}
			string name = string.Empty;
			// A pageRows value of 0 turns page breaks off. startRows counts rows already used on
			// the first page only.
			int pageRows = 0;
			int startRows = 0;
			string attributesHtml = string.Empty;
			// NaN marks the numeric style attribute as absent. When it is present it is added to
			// the style text with a fixed prefix and suffix, after a separator if needed.
			double styleValue = double.NaN;
			string style = string.Empty;
			foreach (System.Collections.Generic.KeyValuePair<string, string> attribute in table.attributes)
			{
				string key = attribute.Key.ToLower();
				if (key == BelleLio.AssemblySite.RebuildVector(24483))
				{
					pageRows = int.Parse(attribute.Value);
				}
				else if (key == BelleLio.AssemblySite.RebuildVector(24498))
				{
					startRows = int.Parse(attribute.Value);
				}
				else if (key == BelleLio.AssemblySite.RebuildVector(24517))
				{
					styleValue = double.Parse(attribute.Value, CultureUti.ciUSA);
				}
				else if (key == BelleLio.AssemblySite.RebuildVector(14450))
				{
					name = attribute.Value;
				}
				else if (key == BelleLio.AssemblySite.RebuildVector(23651))
				{
					style = attribute.Value;
				}
				else
				{
					attributesHtml = attributesHtml + BelleLio.AssemblySite.RebuildVector(54) + attribute.Key + BelleLio.AssemblySite.RebuildVector(13543) + attribute.Value + BelleLio.AssemblySite.RebuildVector(13548);
				}
			}
			if (!Defs.IsNull(styleValue))
			{
				if (!StringUti.IsNull(style) && !style.EndsWith(BelleLio.AssemblySite.RebuildVector(8090)))
				{
					style += BelleLio.AssemblySite.RebuildVector(8090);
				}
				style = style + BelleLio.AssemblySite.RebuildVector(24538) + CultureUti.ToStringUSA(styleValue) + BelleLio.AssemblySite.RebuildVector(24571);
			}
			if (!StringUti.IsNull(style))
			{
				attributesHtml = attributesHtml + BelleLio.AssemblySite.RebuildVector(24580) + style + BelleLio.AssemblySite.RebuildVector(13548);
			}
			if (StringUti.IsNull(name))
			{
				return BelleLio.AssemblySite.RebuildVector(24031);
			}
			// As in TableBlock, the handler receives every attribute of the grid tag.
			HtmlParser.TableArgs tableArgs = new HtmlParser.TableArgs();
			tableArgs.name = name;
			tableArgs.vParams = table.attributes;
			tableHandler(this, tableArgs);
			if (tableArgs.rows.Count == 0)
			{
				return string.Empty;
			}
			// The header is built once and repeated on every page the grid opens.
			System.Text.StringBuilder header = new System.Text.StringBuilder();
			header.Append(BelleLio.AssemblySite.RebuildVector(24597));
			foreach (HtmlParser.HeaderRow headerRow in headerRows)
			{
				if (!StringUti.IsNull(headerRow.caption))
				{
					header.Append(headerRow.caption);
				}
				header.Append(BelleLio.AssemblySite.RebuildVector(24612));
				for (int i = 0; i < headerRow.cells.Count; i++)
				{
					header.Append(BelleLio.AssemblySite.RebuildVector(24360));
					if (i == 0)
					{
						// The first cell of each header row gets a fixed extra attribute; spans
						// above 1 are written out.
						header.Append(BelleLio.AssemblySite.RebuildVector(24621));
					}
					if (headerRow.spans[i] > 1)
					{
						header.Append(BelleLio.AssemblySite.RebuildVector(24275) + headerRow.spans[i] + BelleLio.AssemblySite.RebuildVector(2347));
					}
					header.Append(BelleLio.AssemblySite.RebuildVector(10788));
					header.Append(headerRow.cellHtml[i]);
					header.Append(BelleLio.AssemblySite.RebuildVector(24296));
				}
				header.Append(BelleLio.AssemblySite.RebuildVector(24163));
			}
			header.Append(BelleLio.AssemblySite.RebuildVector(24612));
			// Spanning columns have no header cell, because their field becomes the group heading
			// instead.
			foreach (HtmlParser.Column column in columns)
			{
				if (column.header == null || column.IsSpanning)
				{
					continue;
				}
				header.Append(BelleLio.AssemblySite.RebuildVector(24360));
				if (column.header.attributes.ContainsKey(BelleLio.AssemblySite.RebuildVector(24181)))
				{
					header.Append(BelleLio.AssemblySite.RebuildVector(24223) + column.header.attributes[BelleLio.AssemblySite.RebuildVector(24181)] + BelleLio.AssemblySite.RebuildVector(2347));
				}
				header.Append(BelleLio.AssemblySite.RebuildVector(10788));
				header.Append(column.headerHtml);
				header.Append(BelleLio.AssemblySite.RebuildVector(24296));
			}
			header.Append(BelleLio.AssemblySite.RebuildVector(24163));
			header.Append(BelleLio.AssemblySite.RebuildVector(24650));
			// The field of the first spanning column becomes the grouping field; later spanning
			// columns are ignored for grouping.
			string groupField = null;
			foreach (HtmlParser.Column column in columns)
			{
				if (column.IsSpanning)
				{
					groupField = column.cell.attributes[BelleLio.AssemblySite.RebuildVector(14450)];
					break;
				}
			}
			System.Collections.Generic.List<HtmlParser.GridItem> items = new System.Collections.Generic.List<HtmlParser.GridItem>();
			string lastGroup = null;
			for (int j = 0; j < tableArgs.rows.Count; j++)
			{
				HtmlParser.TableArgs.Row row = tableArgs.rows[j];
				// Group headings follow changes between consecutive rows and do not sort. Values
				// A, A, B, A give three headings: A, B, A.
				if (!StringUti.IsNull(groupField) && row.vFields.ContainsKey(groupField))
				{
					string group = row.vFields[groupField].ToString();
					if (group != lastGroup)
					{
						lastGroup = group;
						// A heading spans all columns but one, since the grouping column has no
						// cell of its own.
						items.Add(new HtmlParser.GroupItem
						{
							html = BelleLio.AssemblySite.RebuildVector(24667) + (columns.Count - 1) + BelleLio.AssemblySite.RebuildVector(24702) + StringUti.ToHtml(group, true) + BelleLio.AssemblySite.RebuildVector(24735)
						});
					}
				}
				HtmlParser.RowItem rowItem = new HtmlParser.RowItem();
				rowItem.row = row;
				foreach (HtmlParser.Column column in columns)
				{
					string field = column.cell.attributes[BelleLio.AssemblySite.RebuildVector(14450)];
					// The grouping column gets no cell in the rows, because its value already
					// appears in the heading.
					if (field != groupField)
					{
						HtmlParser.GridCell gridCell = new HtmlParser.GridCell();
						gridCell.field = field;
						gridCell.column = column;
						gridCell.value = row[field];
						// Text is what the merge pass compares. A field missing from the row
						// yields the indexer's fixed placeholder, not null.
						gridCell.text = ((row[field] == null) ? string.Empty : row[field].ToString());
						rowItem.cells.Add(gridCell);
					}
				}
				items.Add(rowItem);
			}
			// Merge columns are numbered in column order. That order makes the merges nest: a
			// change in an earlier merge column ends all merges in later ones.
			System.Collections.Generic.Dictionary<string, HtmlParser.MergeState> merges = new System.Collections.Generic.Dictionary<string, HtmlParser.MergeState>();
			foreach (HtmlParser.Column column in columns)
			{
				string field = column.cell.attributes[BelleLio.AssemblySite.RebuildVector(14450)];
				if (column.merge)
				{
					merges[field] = new HtmlParser.MergeState
					{
						field = field,
						order = merges.Count
					};
				}
			}
			if (columns.Count >= 0)
			{
				foreach (HtmlParser.GridItem item in items)
				{
					if (!(item is HtmlParser.RowItem rowItem))
					{
						// a group heading ends every merge, so no row span crosses it
						foreach (HtmlParser.MergeState value in merges.Values)
						{
							value.last = null;
						}
						continue;
					}
					// For merge fields, rowSpan grows on the first cell of a run of equal text and
					// drops to 0 on the cells it covers. With merge columns Country and City and
					// rows (X,P), (Y,P), the Country change on the second row clears City's run,
					// so the second P starts a new cell.
					foreach (HtmlParser.GridCell gridCell in rowItem.cells)
					{
						if (!merges.ContainsKey(gridCell.field))
						{
							continue;
						}
						HtmlParser.MergeState mergeState = merges[gridCell.field];
						if (mergeState.last == null)
						{
							mergeState.last = gridCell;
						}
						else if (mergeState.last.text == gridCell.text)
						{
							mergeState.last.rowSpan++;
							gridCell.rowSpan = 0;
						}
						else
						{
							foreach (HtmlParser.MergeState value in merges.Values)
							{
								if (value.order >= mergeState.order)
								{
									value.last = null;
								}
							}
							mergeState.last = gridCell;
						}
					}
				}
			}
			// The first page starts at startRows; after a break the count restarts at 0.
			int rowCount = startRows;
			bool open = false;
			System.Text.StringBuilder output = new System.Text.StringBuilder();
			int k = 0;
			while (k < items.Count)
			{
				HtmlParser.GridItem gridItem = items[k];
				// A group heading opens a table if none is open and uses up a row, but never
				// starts a page break itself.
				if (gridItem is HtmlParser.GroupItem)
				{
					if (!open)
					{
						open = true;
						output.Append(BelleLio.AssemblySite.RebuildVector(24086) + attributesHtml + BelleLio.AssemblySite.RebuildVector(10788));
						output.Append(header);
						output.Append(BelleLio.AssemblySite.RebuildVector(24756));
					}
					rowCount++;
					k++;
					output.Append(((HtmlParser.GroupItem)gridItem).html);
					continue;
				}
				HtmlParser.RowItem current = gridItem as HtmlParser.RowItem;
				// A row block covers the tallest merge that starts in its first row, so cells
				// merged across those rows stay on one page.
				int span = System.Math.Max(1, System.Linq.Enumerable.Max(current.cells, (HtmlParser.GridCell cell) => cell.rowSpan));
				// Breaks only when a table is open. A block larger than pageRows is still written
				// whole on a fresh page.
				if (pageRows != 0 && rowCount + span > pageRows && open)
				{
					open = false;
					rowCount = 0;
					output.Append(BelleLio.AssemblySite.RebuildVector(24771));
					output.Append(BelleLio.AssemblySite.RebuildVector(24413));
					output.Append(BelleLio.AssemblySite.RebuildVector(24788));
				}
				if (!open)
				{
					open = true;
					output.Append(BelleLio.AssemblySite.RebuildVector(24086) + attributesHtml + BelleLio.AssemblySite.RebuildVector(10788));
					output.Append(header);
					output.Append(BelleLio.AssemblySite.RebuildVector(24756));
				}
				// Because of the reset at group headings, every item inside a block is a row.
				for (int l = 0; l < span; l++)
				{
					HtmlParser.RowItem spanned = items[k + l] as HtmlParser.RowItem;
					output.Append(BelleLio.AssemblySite.RebuildVector(24612));
					bool first = true;
					foreach (HtmlParser.GridCell gridCell in spanned.cells)
					{
						// A hidden cell also uses up the leading position, so if the leading cell
						// is covered, no cell in that line gets the extra first class.
						if (gridCell.rowSpan == 0)
						{
							first = false;
							continue;
						}
						HtmlParser.Column column = gridCell.column;
						output.Append(BelleLio.AssemblySite.RebuildVector(24360));
						if (gridCell.rowSpan > 1)
						{
							output.Append(BelleLio.AssemblySite.RebuildVector(24877) + gridCell.rowSpan + BelleLio.AssemblySite.RebuildVector(2347));
						}
						if (column.cell.attributes.ContainsKey(BelleLio.AssemblySite.RebuildVector(24181)))
						{
							output.Append(BelleLio.AssemblySite.RebuildVector(24223) + column.cell.attributes[BelleLio.AssemblySite.RebuildVector(24181)] + (first ? BelleLio.AssemblySite.RebuildVector(24898) : string.Empty) + BelleLio.AssemblySite.RebuildVector(2347));
						}
						if (column.width > 0)
						{
							output.Append(BelleLio.AssemblySite.RebuildVector(24911) + column.width + BelleLio.AssemblySite.RebuildVector(24404));
						}
						output.Append(BelleLio.AssemblySite.RebuildVector(10788));
						// The cell content is wrapped in fixed markup that carries the row span
						// twice, which ties the inner content to the merged height.
						output.Append(BelleLio.AssemblySite.RebuildVector(24940) + gridCell.rowSpan + BelleLio.AssemblySite.RebuildVector(24979) + gridCell.rowSpan + BelleLio.AssemblySite.RebuildVector(25010));
						WriteValue(gridCell.value, column.cell.attributes, output);
						output.Append(BelleLio.AssemblySite.RebuildVector(12896));
						output.Append(BelleLio.AssemblySite.RebuildVector(24296));
						first = false;
					}
					output.Append(BelleLio.AssemblySite.RebuildVector(24163));
					rowCount++;
				}
				k += span;
			}
			// Closes the last page's table. When no item was written, the output stays empty.
			if (open)
			{
				output.Append(BelleLio.AssemblySite.RebuildVector(24771));
				output.Append(BelleLio.AssemblySite.RebuildVector(24413));
			}
			return output.ToString();
		}
		/// <summary>
		/// Writes one cell value. Null writes nothing. Doubles are scaled through vScale and
		/// optionally rounded, enums use their display text, and other values use ToString. A
		/// boolean wrap attribute (parsed with Convert.ToBoolean) puts fixed markup around the
		/// value.
		/// </summary>
		private void WriteValue(object value, System.Collections.Generic.Dictionary<string, string> attributes, System.Text.StringBuilder output)
		{
			if (value == null)
			{
				return;
			}
			bool wrap = attributes.ContainsKey(BelleLio.AssemblySite.RebuildVector(25021)) && System.Convert.ToBoolean(attributes[BelleLio.AssemblySite.RebuildVector(25021)]);
			if (wrap)
			{
				output.Append(BelleLio.AssemblySite.RebuildVector(17086));
			}
			if (value is double)
			{
				double factor = 1;
				if (vScale != null && attributes.ContainsKey(BelleLio.AssemblySite.RebuildVector(25030)))
				{
					factor = MathUti.ScaleValue(attributes[BelleLio.AssemblySite.RebuildVector(25030)], vScale);
				}
				// A decimals attribute rounds the scaled value and formats it through CultureUti;
				// ScaleDecimals adjusts the count to the factor.
				if (attributes.ContainsKey(BelleLio.AssemblySite.RebuildVector(25039)))
				{
					int decimals = MathUti.ScaleDecimals(int.Parse(attributes[BelleLio.AssemblySite.RebuildVector(25039)]), factor, false);
					output.Append(CultureUti.ToString(System.Math.Round((double)value * factor, decimals), decimals, false));
				}
				else
				{
					// Without a decimals attribute, the scaled double is appended with
					// StringBuilder's default formatting in the current culture.
					output.Append((double)value * factor);
				}
			}
			else if (value is System.Enum)
			{
				output.Append(ReflectUti.ToText((System.Enum)value));
			}
			else
			{
				output.Append(value);
			}
			if (wrap)
			{
				output.Append(BelleLio.AssemblySite.RebuildVector(17102));
			}
		}
		public event HtmlParser.TableEvent onTable
		{
			add
			{
				tableHandler += value;
			}
			remove
			{
				tableHandler -= value;
			}
		}
		/// <summary>
		/// Reads two attributes. A command attribute wins and is true only when its evaluated
		/// result converts to a positive integer. Otherwise an expression attribute is evaluated by
		/// ExpressionEvaluation and is true when the result is nonzero. With neither attribute, the
		/// condition is false.
		/// </summary>
		private bool IsConditionTrue(HtmlTag tag)
		{
			string expression = string.Empty;
			string command = string.Empty;
			foreach (System.Collections.Generic.KeyValuePair<string, string> attribute in tag.attributes)
			{
				string key = attribute.Key.ToLower();
				if (key == BelleLio.AssemblySite.RebuildVector(25056))
				{
					expression = attribute.Value;
				}
				else if (key == BelleLio.AssemblySite.RebuildVector(25075))
				{
					command = attribute.Value;
				}
			}
			if (!StringUti.IsNull(command))
			{
				return StringUti.ToInt(Evaluate(command), 0) > 0;
			}
			if (StringUti.IsNull(expression))
			{
				return false;
			}
			ExpressionEvaluation expressionEvaluation = new ExpressionEvaluation(expression, false);
			// Field names inside the expression are resolved through OnConditionField, using onIf
			// and onVariable.
			expressionEvaluation.OnField += new ExpressionEvaluation.FieldEvent(OnConditionField);
			return !MathUti.IsZero(expressionEvaluation.Evaluate());
		}
		/// <summary>
		/// The inner HTML is processed only when the condition holds, so commands in a false branch
		/// never run and raise no events.
		/// </summary>
		private string IfBlock(string content)
		{
			HtmlTag htmlTag = System.Linq.Enumerable.First(new HtmlDocument(content)) as HtmlTag;
			if (!IsConditionTrue(htmlTag))
			{
				return string.Empty;
			}
			return Process(htmlTag.innerHtml, false);
		}
		public event HtmlParser.IfEvent onIf
		{
			add
			{
				ifHandler += value;
			}
			remove
			{
				ifHandler -= value;
			}
		}
		/// <summary>
		/// Repeats the inner HTML while onRepeat keeps reporting more items. It returns null
		/// without a handler, which the caller appends as nothing, and a fixed message without a
		/// name attribute.
		/// </summary>
		private string RepeatBlock(string content)
		{
			if (repeatHandler == null)
			{
				return null;
			}
			HtmlTag htmlTag = System.Linq.Enumerable.First(new HtmlDocument(content)) as HtmlTag;
			string name = string.Empty;
			foreach (System.Collections.Generic.KeyValuePair<string, string> attribute in htmlTag.attributes)
			{
				if (attribute.Key.ToLower() == BelleLio.AssemblySite.RebuildVector(14450))
				{
					name = attribute.Value;
				}
			}
			if (StringUti.IsNull(name))
			{
				return BelleLio.AssemblySite.RebuildVector(25106);
			}
			string innerHtml = htmlTag.innerHtml;
			System.Text.StringBuilder output = new System.Text.StringBuilder();
			HtmlParser.RepeatArgs repeatArgs = new HtmlParser.RepeatArgs();
			repeatArgs.name = name;
			repeatArgs.eof = false;
			repeatArgs.index = 0;
			// Before each call eof is set to true, so a handler must clear it to emit another
			// copy. A handler with three items clears it for indexes 0, 1 and 2 and leaves it set
			// at 3, which gives three copies.
			while (!repeatArgs.eof)
			{
				repeatArgs.eof = true;
				repeatHandler(this, repeatArgs);
				if (!repeatArgs.eof)
				{
					// The inner HTML is processed again each time, so variables read inside it can
					// reflect the handler's current item.
					output.Append(Process(innerHtml, false));
				}
				repeatArgs.index++;
			}
			return output.ToString();
		}
		public event HtmlParser.RepeatEvent onRepeat
		{
			add
			{
				repeatHandler += value;
			}
			remove
			{
				repeatHandler -= value;
			}
		}
		public event HtmlParser.InlineImageEvent onInlineImage
		{
			add
			{
				inlineImageHandler += value;
			}
			remove
			{
				inlineImageHandler -= value;
			}
		}
		public event HtmlParser.CommandEvent onCommand
		{
			add
			{
				commandHandler += value;
			}
			remove
			{
				commandHandler -= value;
			}
		}
		/// <summary>
		/// Walks condition wrappers recursively, adding columns only from wrappers whose condition
		/// holds; any other tag goes to AddColumn.
		/// </summary>
		private void CollectColumns(HtmlTag tag, ref HtmlParser.TableContext context)
		{
			if (tag == null)
			{
				return;
			}
			if (tag.name.ToLower() == BelleLio.AssemblySite.RebuildVector(24452))
			{
				if (IsConditionTrue(tag))
				{
					foreach (HtmlElement child in tag.children)
					{
						CollectColumns(child as HtmlTag, ref context);
					}
				}
			}
			else
			{
				AddColumn(tag, context.columns);
			}
		}
		/// <summary>
		/// Supplies the value of a field named in a condition expression. An onIf answer becomes 1
		/// or 0 and wins. Otherwise an onVariable value is read as a number. If neither handler
		/// gives a value, e.Value is left untouched.
		/// </summary>
		private void OnConditionField(object sender, ExpressionEvaluation.FieldArgs e)
		{
			HtmlParser.IfArgs ifArgs = new HtmlParser.IfArgs();
			ifArgs.condition = e.FieldName;
			HtmlParser.IfEvent ifEvent = ifHandler;
			if (ifEvent != null)
			{
				ifEvent(this, ifArgs);
			}
			if (ifArgs.answer.HasValue)
			{
				e.Value = (ifArgs.answer.Value ? 1 : 0);
				return;
			}
			if (variableHandler != null)
			{
				HtmlParser.VariableArgs variableArgs = new HtmlParser.VariableArgs();
				variableArgs.name = e.FieldName;
				variableHandler(this, variableArgs);
				if (variableArgs.value != null)
				{
					// FindValue writes numbers in the USA culture, SetValue(RecordInterface) in the current one
					e.Value = variableArgs.value.TryParseUSA(out double number) ? number : double.Parse(variableArgs.value);
				}
			}
		}
		/// <summary>
		/// Passed to onVariable. A handler fills value, and null means unknown. The SetValue
		/// helpers leave a value that is already set untouched, so with several handlers the first
		/// to answer wins.
		/// </summary>
		public class VariableArgs : System.EventArgs
		{
			public string name;
			public string value;
			/// <summary>
			/// Fills value from the current record's field of the same name. It returns false when
			/// a value is already set, the name is empty, the record is at its end or the field is
			/// missing. A null field becomes an empty string.
			/// </summary>
			public bool SetValue(RecordInterface ri)
			{
				if (value != null || StringUti.IsNull(name))
				{
					return false;
				}
				if (ri.Eof || !ri.FieldExists(name))
				{
					return false;
				}
				object field = ri.GetField(name);
				value = ((field == null) ? string.Empty : field.ToString());
				return true;
			}
			/// <summary>
			/// Fills value from a member of o found through its name attributes, with an optional
			/// prefix added to those names.
			/// </summary>
			public bool SetValue(object o, string prefix = null, bool toHtml = false)
			{
				return FindValue(name, o, ref value, prefix, toHtml);
			}
			/// <summary>
			/// Looks for a member whose Name or Text attribute, with the prefix, equals name, and
			/// only then for one whose Serialize attribute matches. The value is formatted by type:
			/// enums by name, doubles and decimals in the USA culture, booleans as the fixed true
			/// or false string, anything else by ToString. A null member value gives an empty
			/// string and still counts as found.
			/// </summary>
			private static bool FindValue(string name, object target, ref string result, string prefix = null, bool toHtml = false)
			{
				if (target == null || result != null || StringUti.IsNull(name))
				{
					return false;
				}
				System.Reflection.MemberInfo memberInfo = null;
				System.Type type = target.GetType();
				if (memberInfo == null)
				{
					foreach (System.Reflection.MemberInfo current in ReflectUti.EnumFields(type, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.FlattenHierarchy, true))
					{
						string text = null;
						if (text == null)
						{
							NameAttribute nameAttribute = ReflectUti.Attribute<NameAttribute>(current);
							if (nameAttribute != null)
							{
								text = prefix + nameAttribute.name;
							}
						}
						if (text == null)
						{
							TextAttribute textAttribute = ReflectUti.Attribute<TextAttribute>(current);
							if (textAttribute != null)
							{
								text = prefix + textAttribute.text;
							}
						}
						if (text != null && text == name)
						{
							memberInfo = current;
							break;
						}
					}
				}
				if (memberInfo == null)
				{
					foreach (System.Reflection.MemberInfo current in ReflectUti.EnumFields(type, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.FlattenHierarchy, true))
					{
						string serializedName = null;
						if (serializedName == null)
						{
							SerializeAttribute serializeAttribute = ReflectUti.Attribute<SerializeAttribute>(current);
							if (serializeAttribute != null)
							{
								serializedName = prefix + serializeAttribute.name;
							}
						}
						if (serializedName != null && serializedName == name)
						{
							memberInfo = current;
							break;
						}
					}
				}
				if (memberInfo != null)
				{
					object value = ReflectUti.GetValue(memberInfo, target);
					if (value != null)
					{
						if (ReflectUti.FieldType(memberInfo).IsEnum)
						{
							result = ReflectUti.EnumToName(value, true, true);
						}
						else if (ReflectUti.FieldType(memberInfo) == typeof(double))
						{
							result = CultureUti.ToStringUSA((double)value);
						}
						else if (ReflectUti.FieldType(memberInfo) == typeof(decimal))
						{
							result = CultureUti.ToStringUSA((decimal)value);
						}
						else if (ReflectUti.FieldType(memberInfo) == typeof(bool))
						{
							result = (((bool)value) ? BelleLio.AssemblySite.RebuildVector(22512) : BelleLio.AssemblySite.RebuildVector(2142));
						}
						else
						{
							result = (toHtml ? StringUti.ToHtml(value.ToString(), true) : value.ToString());
						}
					}
					else
					{
						result = string.Empty;
					}
					return true;
				}
				// A dotted name such as "Owner.City" finds the member named Owner by its plain
				// name and then searches its value for City. The prefix and HTML encoding are not
				// passed to the nested lookup.
				int dot = name.IndexOf('.');
				if (dot >= 0)
				{
					string fieldName = name.Substring(0, dot);
					memberInfo = ReflectUti.FindField(type, fieldName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.FlattenHierarchy);
					if (memberInfo != null)
					{
						return FindValue(name.Substring(dot + 1), ReflectUti.GetValue(memberInfo, target), ref result, null, false);
					}
				}
				return false;
			}
		}
		/// <summary>
		/// A column parsed from a table or grid block, holding its tags and their pre-processed
		/// HTML.
		/// </summary>
		private class Column : HtmlTag
		{
			/// <summary>
			/// A column without a cell always spans. Otherwise either of two attributes on the
			/// column tag, when equal to a fixed value ignoring case, makes it span.
			/// </summary>
			public bool IsSpanning
			{
				get
				{
					if (cell == null)
					{
						return true;
					}
					if (attributes.ContainsKey(BelleLio.AssemblySite.RebuildVector(25574)) && attributes[BelleLio.AssemblySite.RebuildVector(25574)].ToLower() == BelleLio.AssemblySite.RebuildVector(2860))
					{
						return true;
					}
					if (attributes.ContainsKey(BelleLio.AssemblySite.RebuildVector(25593)) && attributes[BelleLio.AssemblySite.RebuildVector(25593)].ToLower() == BelleLio.AssemblySite.RebuildVector(2860))
					{
						return true;
					}
					return false;
				}
			}
			public HtmlTag header;
			public string headerHtml;
			public HtmlTag subHeader;
			public string subHeaderHtml;
			public HtmlTag cell;
			public int width;
			/// <summary>
			/// Set from the cell tag's merge attribute in grids; equal consecutive values in such a
			/// column are joined vertically.
			/// </summary>
			public bool merge;
		}
		/// <summary>
		/// One extra grid header line, whose three lists stay parallel, one entry per header cell.
		/// </summary>
		private class HeaderRow : HtmlTag
		{
			public string caption;
			public System.Collections.Generic.List<HtmlTag> cells = new System.Collections.Generic.List<HtmlTag>();
			public System.Collections.Generic.List<int> spans = new System.Collections.Generic.List<int>();
			public System.Collections.Generic.List<string> cellHtml = new System.Collections.Generic.List<string>();
			/// <summary>
			/// The span attribute defaults to 1; int.Parse throws on a non-numeric value.
			/// </summary>
			public static int GetSpan(HtmlTag tag)
			{
				if (!tag.attributes.ContainsKey(BelleLio.AssemblySite.RebuildVector(25612)))
				{
					return 1;
				}
				return int.Parse(tag.attributes[BelleLio.AssemblySite.RebuildVector(25612)]);
			}
		}
		/// <summary>
		/// Base for the grid's flat item list, which mixes group headings and data rows in output
		/// order.
		/// </summary>
		private class GridItem
		{
		}
		private class GroupItem : HtmlParser.GridItem
		{
			public string html;
		}
		private class RowItem : HtmlParser.GridItem
		{
			public HtmlParser.TableArgs.Row row;
			public System.Collections.Generic.List<HtmlParser.GridCell> cells = new System.Collections.Generic.List<HtmlParser.GridCell>();
		}
		private class ItemGroup
		{
			public System.Collections.Generic.List<HtmlParser.GridItem> items = new System.Collections.Generic.List<HtmlParser.GridItem>();
		}
		/// <summary>
		/// One grid cell. A rowSpan of 1 is normal, above 1 it covers that many rows, and 0 means
		/// it is hidden under a cell above.
		/// </summary>
		private class GridCell
		{
			public int rowSpan = 1;
			public string field;
			public string text;
			public HtmlParser.Column column;
			public object value;
		}
		/// <summary>
		/// Merge progress for one field. last is the cell whose run is still open, and order is the
		/// field's rank among merge columns.
		/// </summary>
		private class MergeState
		{
			public string field;
			public HtmlParser.GridCell last;
			public int order;
		}
		/// <summary>
		/// Passed to onTable. The handler reads name and vParams and adds rows only through NewRow,
		/// AddObject or AddEnumerable, because rows itself is internal.
		/// </summary>
		public class TableArgs : System.EventArgs
		{
			public string name;
			public System.Collections.Generic.Dictionary<string, string> vParams = new System.Collections.Generic.Dictionary<string, string>();
			internal System.Collections.Generic.List<HtmlParser.TableArgs.Row> rows = new System.Collections.Generic.List<HtmlParser.TableArgs.Row>();
			public HtmlParser.TableArgs.Row NewRow()
			{
				HtmlParser.TableArgs.Row row = new HtmlParser.TableArgs.Row();
				rows.Add(row);
				return row;
			}
			public HtmlParser.TableArgs.Row AddObject(object o, string prefix = null)
			{
				HtmlParser.TableArgs.Row row = NewRow();
				// Stores the row's one-based position under a fixed key, so the third object added
				// gets 3.
				row[BelleLio.AssemblySite.RebuildVector(25627)] = rows.Count;
				row.Set(o, prefix);
				return row;
			}
			public void AddEnumerable(System.Collections.IEnumerable o, string prefix = null)
			{
				foreach (object item in o)
				{
					AddObject(item, prefix);
				}
			}
			/// <summary>
			/// One data row keyed by field name.
			/// </summary>
			public class Row
			{
				public System.Collections.Generic.Dictionary<string, object> vFields = new System.Collections.Generic.Dictionary<string, object>();
				public object this[string index]
				{
					get
					{
						if (!vFields.ContainsKey(index))
						{
							// A missing field returns a fixed placeholder instead of null, so
							// renderers still write something for it.
							return BelleLio.AssemblySite.RebuildVector(9031);
						}
						return vFields[index];
					}
					set
					{
						vFields[index] = value;
					}
				}
				public void Set(object o, string prefix = null)
				{
					System.Collections.Generic.List<object> visited = new System.Collections.Generic.List<object>();
					AddFields(o, prefix, visited);
				}
				/// <summary>
				/// Copies every member that has a Name, Text or Serialize attribute and is not
				/// marked invisible. Native values are stored under their name. Objects are
				/// followed recursively with the name plus a fixed separator as prefix, and Angle
				/// and ISerializableAsValue members also store their own value under the name.
				/// Objects already in visited (by Equals) are skipped, which stops cycles.
				/// </summary>
				private void AddFields(object target, string prefix, System.Collections.Generic.List<object> visited)
				{
					if (target == null || visited.Contains(target))
					{
						return;
					}
					visited.Add(target);
					foreach (System.Reflection.MemberInfo current in ReflectUti.EnumFields(target.GetType(), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.FlattenHierarchy, true))
					{
						if (ReflectUti.Attribute<VisibleAttribute>(current) != null && !ReflectUti.Attribute<VisibleAttribute>(current).visible || (ReflectUti.Attribute<NameAttribute>(current) == null && ReflectUti.Attribute<TextAttribute>(current) == null && ReflectUti.Attribute<SerializeAttribute>(current) == null))
						{
							continue;
						}
						string name = ReflectUti.Name(current, prefix);
						if (StringUti.IsNull(name))
						{
							continue;
						}
						System.Type type = ReflectUti.FieldType(current);
						object value = ReflectUti.GetValue(current, target);
						if (value != null)
						{
							if (!ReflectUti.IsNative(type))
							{
								if (value is Angle)
								{
									vFields[name] = ((Angle)value).deg;
								}
								else if (value is ISerializableAsValue)
								{
									vFields[name] = ((ISerializableAsValue)value).SerializableValue;
								}
								AddFields(value, name + BelleLio.AssemblySite.RebuildVector(57), visited);
							}
							else if (!ReflectUti.IsNull(value))
							{
								vFields[name] = value;
							}
						}
					}
				}
			}
		}
		public class IfArgs : System.EventArgs
		{
			public string condition;
			/// <summary>
			/// Left null when the handler has no opinion, which lets OnConditionField fall back to
			/// onVariable.
			/// </summary>
			public System.Nullable<bool> answer;
		}
		/// <summary>
		/// Passed to onRepeat. index counts calls from 0, and the handler clears eof to ask for
		/// another copy.
		/// </summary>
		public class RepeatArgs : System.EventArgs
		{
			public string name;
			public int index;
			public bool eof;
		}
		public class InlineImageArgs : System.EventArgs
		{
			public string name;
			public System.Drawing.Image value;
			/// <summary>
			/// Set by a handler that keeps ownership of the image; otherwise the parser disposes it
			/// after encoding.
			/// </summary>
			public bool notDispose;
		}
		/// <summary>
		/// Passed to onCommand for unknown function names. A non-null result ends the lookup.
		/// </summary>
		public class CommandArgs : System.EventArgs
		{
			public string command;
			public System.Collections.Generic.List<string> args;
			public string result;
		}
		/// <summary>
		/// Counters are created on the first ParagraphNumber call and kept for every parser that
		/// holds this instance.
		/// </summary>
		public class Shared
		{
			internal System.Collections.Generic.List<int> counters;
		}
		/// <summary>
		/// Carries the column list through the recursive CollectColumns walk.
		/// </summary>
		private struct TableContext
		{
			public HtmlParser parser;
			public System.Collections.Generic.List<HtmlParser.Column> columns;
		}
		public delegate void VariableEvent(object sender, HtmlParser.VariableArgs e);
		public delegate void TableEvent(object sender, HtmlParser.TableArgs e);
		public delegate void IfEvent(object sender, HtmlParser.IfArgs e);
		public delegate void InlineImageEvent(object sender, HtmlParser.InlineImageArgs e);
		public delegate void RepeatEvent(object sender, HtmlParser.RepeatArgs e);
		public delegate void CommandEvent(object sender, HtmlParser.CommandArgs e);
	}
}
