/*
 * Represents an element with a name, an attribute map and child elements, and rebuilds its markup
 * by recursing through each child's html property.
 */
namespace TeltaZo
{
	using System.Text;
	using System.Collections.Generic;
	public class HtmlTag : HtmlElement
	{
		/// <summary>
		/// Each entry is written as key="value" in dictionary order, with the value inserted
		/// unchanged.
		/// </summary>
		public Dictionary<string, string> attributes = new Dictionary<string, string>();
		public List<HtmlElement> children = new List<HtmlElement>();
		public HtmlTag()
		{
		}
		string _name;
		public string name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}
		bool _autoClosing;
		public bool autoClosing
		{
			get
			{
				return _autoClosing;
			}
			set
			{
				_autoClosing = value;
			}
		}
		/// <summary>
		/// Yields direct children only; descendants are reached by enumerating each child in turn.
		/// </summary>
		public override IEnumerator<HtmlElement> GetEnumerator()
		{
			foreach (var c in children)
				yield return c;
		}
		public override string ToString()
		{
			return name + " [" + children.Count.ToString() + "]";
		}
		public override string innerHtml
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (var e in children)
					sb.Append(e.html);
				return sb.ToString();
			}
		}
		private string attributesHtml
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach(var attribute in attributes)
					sb.Append(" " + attribute.Key + "=\"" + attribute.Value + "\"");
				return sb.ToString();
			}
		}
		public override string html
		{
			get
			{
				string html = innerHtml;
				// An autoClosing tag is written as <name attrs/>, and its children are left out of
				// the output.
				if (!autoClosing)
					return "<" + name + attributesHtml + ">" + html + "</" + name + ">";
				else
					return "<" + name + attributesHtml + "/>";
			}
		}
	}
}
