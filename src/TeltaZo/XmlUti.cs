/*
 * Renders an XML string as indented, coloured HTML divs by recursing over elements and their text
 * nodes, with names and values HTML-encoded. FindChild walks a slash-separated path of child
 * names, where a segment can also be a wildcard, and returns the first node that matches.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace TeltaZo
{
	public static class XmlUti
	{
		public static String ConvertXmlToHtml(string xmlString)
		{
			StringBuilder sb = new StringBuilder();

			XmlDocument doc = new XmlDocument();
			// With no resolver, the load does not fetch external resources referenced by the
			// document.
			doc.XmlResolver = null;
			doc.LoadXml(xmlString);

			// Starting at level 1 indents the root by 1em, and each child adds another em.
			sb.AppendLine(doc.DocumentElement.ToHTML(1));

			return sb.ToString();
		}

		public static XmlNode FindChild(this XmlNode element, String Path)
		{
			String key = Path;
			// For "a/b/c" the key is "a" and the rest is "b/c". A path with no slash uses the
			// whole string as the key and leaves the rest empty.
			int idx = Path.IndexOf('/');
			if( idx >= 0 )
			{
				key = Path.Substring(0, idx);
				Path = Path.Substring(idx + 1);
			}
			else
			{
				Path = "";
			}
			
			foreach (XmlNode node in element.ChildNodes)
			{
				// Matching is depth-first and case-insensitive. When a branch finds nothing, the
				// loop goes on to the next sibling, so "*" tries every child in turn.
				if ((key == "*") || (node.Name.Equals(key, StringComparison.CurrentCultureIgnoreCase)))
				{
					if (StringUti.IsNull(Path))
					{
						return node; // è il nodo trovato
					}
					else
					{
						// passo al livello successivo
						XmlNode found = FindChild(node, Path);
						if (found != null) return found;
                    }
				}
			}

			return null;
        }

		public static String ToHTML(this XmlNode element, int level = 0)
		{
			StringBuilder sb = new StringBuilder();

			if (element is XmlElement)
			{
				String tag_c = "<span style='color:red;'>";
				String tag_b = "<span style='color:blue;'>";
				String tag_s = "<span style='font-style:italic;'>";
				String tag_e = "</span>";

				String label = "&lt" + WebUtility.HtmlEncode(element.Name) + "&gt";
				String gap = "&nbsp;&nbsp;";
				String dots = "..";

				sb.AppendLine("<div style='padding-left:" + level.ToString() + "em;'>" + tag_s + label);
				foreach (XmlAttribute attrib in element.Attributes)
				{
					sb.AppendLine("<span style='color:blue;'>" + WebUtility.HtmlEncode(attrib.Name) + "&gt" + dots + gap + "&lt" + WebUtility.HtmlEncode(attrib.Value) + "&gt" + gap);
				}

				// The trailing span is blue for a leaf and red when children follow.
				if (element.ChildNodes.Count == 0)
				{
					sb.AppendLine(tag_b + "&nbsp;</div>");
				}
				else
				{
					sb.AppendLine(tag_c + "&nbsp;</div>");
				}


				foreach (XmlNode childElement in element.ChildNodes)
				{
					sb.AppendLine(ToHTML(childElement, level + 1));
				}

				if (element.ChildNodes.Count > 0)
				{
					// Inserting at index 3 places the slash after "&lt", which gives the closing
					// label "&lt/name&gt".
					sb.AppendLine("<div style='padding-left:" + level.ToString() + "em;'>" + tag_e + label.Insert(3, "/") + tag_c + "&nbsp;</div>");
				}
			}
			else if (element is XmlText)
			{
				String tag_b = "<span style='color:blue;'>";
				String tag_s = "<span style='font-style:italic;'>";
				// Text content is shown between the same bracket markers that element names use.
				// Node types other than elements and text render as an empty string.
				String label = "&lt" + WebUtility.HtmlEncode(element.Value) + "&gt";

				sb.AppendLine("<div style='padding-left:" + level.ToString() + "em;'>" + tag_s + label);
				sb.AppendLine(tag_b + "&nbsp;</div>");
			}

			return sb.ToString();
		}


	}
}
