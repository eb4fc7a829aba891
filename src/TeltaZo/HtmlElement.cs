/*
 * Base for parsed nodes: each exposes its markup through html and innerHtml, enumerates its direct
 * children, and childrenAll walks all descendants recursively.
 */
namespace TeltaZo
{
    using System.Collections;
    using System.Collections.Generic;

    public abstract class HtmlElement : IEnumerable< HtmlElement>
    {
        public abstract string innerHtml
        {
            get;
        }

        public abstract string html
        {
            get;
        }

        /// <summary>
        /// Leaves have no children unless a subclass overrides this.
        /// </summary>
        public virtual IEnumerator< HtmlElement> GetEnumerator()
        {
            yield break;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Pre-order: each child precedes its own descendants.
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
    }
}
