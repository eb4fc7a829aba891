/*
 * Turns an HTML-like string into a tree of HtmlTag and HtmlLiteral nodes and keeps the top-level
 * nodes in a list that the class enumerates. Parse walks the input one character at a time,
 * buffering text and using a stack of open tags. ParseElement, ParseTagName and ParseAttribute
 * share the index passed by ref, and each leaves it on the last character it consumed so that
 * Parse's loop increment steps past it. Closing tags pop whatever tag is innermost without
 * comparing names, and tags still open at the end are closed implicitly. Any exception while
 * parsing is rethrown as HtmlDocumentException with the line and column reached.
 */
namespace TeltaZo
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;
    using BelleLio;

    public class HtmlDocument : IEnumerable< HtmlElement>
    {
        /// <summary>
        /// Top-level nodes in document order; each Parse call clears and rebuilds it.
        /// </summary>
        List< HtmlElement> nodes = new List< HtmlElement>();

        /// <summary>
        /// Parsing happens here, so malformed input fails at construction with
        /// HtmlDocumentException.
        /// </summary>
        public HtmlDocument(string html)
        {
            Parse(html);
        }

        /// <summary>
        /// The stack holds tags whose end has not been seen yet, and text collects characters not
        /// yet assigned to any node.
        /// </summary>
        void Parse(string html)
        {
            // Zero-based position used in error messages; column resets on each '\n' and counts
            // only characters this loop steps over.
            int line = 0;
            int column = 0;
            // Each match of this pattern is replaced by as many '\n' characters as group 1 held
            // Environment.NewLine sequences, so the line counter still follows the input; a match
            // spanning two line breaks becomes "\n\n". Singleline makes '.' in the pattern also
            // match newlines.
            html = Regex.Replace(html, AssemblySite.RebuildVector(13249), delegate (Match match) {
                string removed = match.Groups[1].Value;
                int newLines = removed.Split(new string[] { Environment.NewLine }, StringSplitOptions.None).Length - 1;
                if (newLines > 0) return new string('\n', newLines);
                return string.Empty;
            }, RegexOptions.Singleline);
            this.nodes.Clear();
            Stack< HtmlTag> openTags = new Stack< HtmlTag>();
            string text = string.Empty;
            try
            {
                for (int i = 0; i < html.Length; i++)
                {
                    char ch = html[i];
                    column++;
                    switch (ch)
                    {
                        case '\n':
                            line++;
                            column = 0;
                            text += ch.ToString();
                            break;
                        case '<':
                            // A '<' as the last character makes html[i + 1] throw, which the catch
                            // reports as a parse error. For a closing tag its name is skipped, not
                            // checked, and i stops on '>'.
                            if (html[i + 1] == '/')
                            {
                                i++;
                                while (html[i] != '>')
                                {
                                    i++;
                                }
                                // The innermost open tag is closed whatever name was written; with
                                // no tag open Pop throws InvalidOperationException, reported
                                // through the catch. The tag is attached to its parent only now,
                                // before any later text is flushed, so siblings keep source order.
                                HtmlTag closed = openTags.Pop();
                                if (false == StringUti.IsNull(text))
                                {
                                    // Text just before the closing tag belongs to the tag being
                                    // closed.
                                    closed.children.Add(new HtmlLiteral() { _html = text });
                                    text = string.Empty;
                                }
                                if (openTags.Count > 0)
                                {
                                    openTags.Peek().children.Add(closed);
                                }
                                else
                                {
                                    this.nodes.Add(closed);
                                }
                            }
                            else
                            {
                                // Pending text goes to the innermost open tag, or to the root when
                                // none is open, before the new element is read.
                                if (false == StringUti.IsNull(text))
                                {
                                    if (openTags.Count > 0)
                                    {
                                        openTags.Peek().children.Add(new HtmlLiteral() { _html = text });
                                    }
                                    else
                                    {
                                        this.nodes.Add(new HtmlLiteral() { _html = text });
                                    }
                                    text = string.Empty;
                                }
                                bool selfClosing;
                                // ParseElement leaves i on the element's last consumed character,
                                // normally '>'.
                                HtmlElement element = ParseElement(html, ref i, out selfClosing);
                                // Null means a block was skipped up to "-->"; nothing is added.
                                if (element == null) continue;
                                if (selfClosing)
                                {
                                    if (element is HtmlTag)
                                    {
                                        ((HtmlTag)element).autoClosing = true;
                                    }
                                    if (openTags.Count > 0)
                                    {
                                        openTags.Peek().children.Add(element);
                                    }
                                    else
                                    {
                                        this.nodes.Add(element);
                                    }
                                }
                                else
                                {
                                    // Non-self-closing tags wait on the stack and join their
                                    // parent only when closed.
                                    openTags.Push((HtmlTag)element);
                                }
                            }
                            break;
                        default:
                            text += ch.ToString();
                            break;
                    }
                }
                // Trailing text after the last tag goes to the innermost still-open tag.
                if (openTags.Count > 0 && false == StringUti.IsNull(text))
                {
                    openTags.Peek().children.Add(new HtmlLiteral { _html = text });
                    text = string.Empty;
                }
                // Unclosed tags are closed implicitly, each nested into the one beneath it, with
                // the outermost landing in nodes; "<a><b>x" gives a containing b containing "x".
                while (openTags.Count > 0)
                {
                    HtmlTag remaining = openTags.Pop();
                    if (openTags.Count > 0)
                    {
                        openTags.Peek().children.Add(remaining);
                    }
                    else
                    {
                        this.nodes.Add(remaining);
                    }
                }
                // Reached only when no tag was open, since otherwise text was emptied above.
                if (false == StringUti.IsNull(text))
                {
                    this.nodes.Add(new HtmlLiteral { _html = text });
                }
            }
            catch (Exception ex)
            {
                // Index, stack and parser errors alike are wrapped with the one-based line and
                // column; the exception's line field keeps the zero-based value.
                throw new HtmlDocumentException(string.Format(AssemblySite.RebuildVector(13274), ex.Message, line + 1, column + 1))
                {
                    line = line
                };
            }
        }

        /// <summary>
        /// Reads one element from the '&lt;' at index and returns null for a skipped block,
        /// otherwise an HtmlTag, setting selfClosing when the tag ends in "/&gt;".
        /// </summary>
        HtmlElement ParseElement(string html, ref int index, out bool selfClosing)
        {
            selfClosing = false;
            string name = ParseTagName(html, ref index);
            // For this name the input is skipped up to the next "-->", leaving index on its '>';
            // if there is none, index runs to the end of the input.
            if (name == AssemblySite.RebuildVector(13319))
            {
                while (index < html.Length)
                {
                    if (html[index] == '-')
                    {
                        // The bound keeps index + 2 inside the string.
                        if (index < html.Length - 2)
                        {
                            if (html[index + 1] == '-')
                            {
                                if (html[index + 2] == '>')
                                {
                                    index += 2;
                                    break;
                                }
                            }
                        }
                    }
                    index++;
                }
                return null;
            }
            HtmlTag tag = new HtmlTag();
            tag.name = name;
            // For this name the body up to the end marker is kept as one raw literal child, so a
            // '<' inside it is never parsed as markup, and the tag's attributes are not read. If
            // the marker is missing, the tag is returned empty with index still where the name
            // ended.
            if (name == AssemblySite.RebuildVector(13326))
            {
                string endMarker = AssemblySite.RebuildVector(13339);
                int end = html.IndexOf(endMarker, index + 1);
                if (end > 0)
                {
                    // the content starts after the opening tag's '>'
                    int start = html.IndexOf('>', index) + 1;
                    tag.children.Add(new HtmlLiteral { _html = html.Substring(start, end - start) });
                    // stops before the end marker, so that Parse closes the tag there
                    index = end - 1;
                }
                return tag;
            }
            // ParseAttribute usually returns with index on a space, on '>' or just past a closing
            // quote, and this switch decides what follows; reading past the end throws
            // IndexOutOfRangeException.
            for (; ; )
            {
                switch (html[index])
                {
                    case ' ':
                        ParseAttribute(html, ref index, tag);
                        break;
                    case '/':
                        if (html[index + 1] != '>')
                        {
                            throw new Exception(AssemblySite.RebuildVector(13358));
                        }
                        // index moves onto '>' so that Parse's increment steps past the whole tag.
                        index++;
                        selfClosing = true;
                        return tag;
                    case '>':
                        selfClosing = false;
                        return tag;
                    default:
                        ParseAttribute(html, ref index, tag);
                        break;
                }
            }
        }

        /// <summary>
        /// Skips the '&lt;' at index, reads the name and leaves index on the ' ', '/' or '&gt;'
        /// that ended it; input that ends first throws.
        /// </summary>
        string ParseTagName(string html, ref int index)
        {
            string name = string.Empty;
            index++;
            while (index < html.Length)
            {
                char ch = html[index];
                switch (ch)
                {
                    case ' ':
                    case '/':
                    case '>':
                        return name;
                    // After '(' the name absorbs everything, spaces and '>' included, until a '/'
                    // directly followed by '>' (index is left on the '/') or the end of input;
                    // "<a(b c)/>" gives the name "a(b c)".
                    case '(':
                        {
                            name += ch.ToString();
                            index++;
                            while (index < html.Length)
                            {
                                ch = html[index];
                                if (ch == '/')
                                {
                                    if (html[index + 1] == '>')
                                    {
                                        return name;
                                    }
                                    name += ch.ToString();
                                }
                                else
                                {
                                    name += ch.ToString();
                                }
                                index++;
                            }
                            return name;
                        }
                    default:
                        name += ch.ToString();
                        break;
                }
                index++;
            }
            throw new Exception(AssemblySite.RebuildVector(13399));
        }

        /// <summary>
        /// Reads one attribute after the character at index and stores it only when a quoted value
        /// closes; a name ended by a space or '&gt;' without a value is dropped.
        /// </summary>
        void ParseAttribute(string html, ref int index, HtmlTag tag)
        {
            string name = string.Empty;
            StringBuilder value = new StringBuilder();
            // '.' means no opening quote has been seen; afterwards quote holds the character that
            // will close the value.
            char quote = '.';
            bool inName = false;
            index++;
            while (index < html.Length)
            {
                char ch = html[index];
                switch (ch)
                {
                    case ' ':
                        // Spaces before a name starts and spaces inside a value go into value.
                        if (!inName || StringUti.IsNull(name))
                        {
                            value.Append(ch);
                        }
                        else
                        {
                            return;
                        }
                        break;
                    case '>':
                        return;
                    case '"':
                    case '\'':
                        // A quote seen before '=', or of the other kind, is literal text, so 'a"b'
                        // keeps its double quote.
                        if (quote == '.' || ch != quote)
                        {
                            value.Append(ch);
                        }
                        else
                        {
                            // Names are lowercased, so HREF and href share one key, and a repeated
                            // attribute overwrites the earlier value; index then moves past the
                            // closing quote.
                            tag.attributes[name.ToLower()] = value.ToString();
                            index++;
                            return;
                        }
                        inName = false;
                        break;
                    case '=':
                        if (inName && false == StringUti.IsNull(name))
                        {
                            if (StringUti.IsNull(name) || quote != '.')
                            {
                                throw new Exception(AssemblySite.RebuildVector(13431));
                            }
                            // The character right after '=' must be ' or " and becomes the closing
                            // quote; the loop's increment then steps over it.
                            quote = html[++index];
                            if (quote != '\'' && quote != '"')
                            {
                                throw new Exception(AssemblySite.RebuildVector(13470));
                            }
                            inName = false;
                        }
                        else
                        {
                            // An '=' inside a value, or before any name, is kept as text.
                            value.Append(ch);
                        }
                        break;
                    default:
                        if (quote == '.')
                        {
                            // '\r' and '\n' are ignored before a name begins; once it has begun,
                            // every ordinary character extends it.
                            if (inName || (ch != ' ' && ch != '\r' && ch != '\n'))
                            {
                                name += ch.ToString();
                                inName = true;
                                // A name equal to this value ends the attribute at once, with
                                // index on its last character.
                                if (name == AssemblySite.RebuildVector(13509)) return;
                            }
                        }
                        else
                        {
                            value.Append(ch);
                        }
                        break;
                }
                index++;
            }
            // Input ending inside an attribute is an error.
            throw new Exception(AssemblySite.RebuildVector(13514));
        }

        /// <summary>
        /// Yields only the top-level nodes; childrenAll also covers descendants.
        /// </summary>
        public IEnumerator< HtmlElement> GetEnumerator()
        {
            foreach (HtmlElement node in nodes)
            {
                yield return node;
            }
        }

        /// <summary>
        /// Pre-order depth-first walk: each top-level node is yielded, then its whole subtree,
        /// before the next one.
        /// </summary>
        public IEnumerable<HtmlElement> childrenAll
        {
            get
            {
                foreach (HtmlElement node in this)
                {
                    yield return node;
                    foreach (HtmlElement child in node.childrenAll)
                    {
                        yield return child;
                    }
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (HtmlElement node in nodes)
            {
                yield return node;
            }
        }
    }
}
