/*
 * Holds a run of raw text; html, innerHtml and ToString return it unchanged.
 */
namespace TeltaZo
{
    public class HtmlLiteral : HtmlElement
    {
        public string _html;

        public override string innerHtml => _html;

        public override string html => _html;

        public override string ToString()
        {
            return _html;
        }
    }
}
