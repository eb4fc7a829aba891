/*
 * Pairs an optional name with a visibility flag that defaults to true.
 */
using System;

namespace TeltaZo
{
    public class VisibleAttribute : Attribute {
        public string name;
        public bool visible;
        /// <summary>
        /// Chosen for a lone bool argument, e.g. Visible(false), which leaves name null.
        /// </summary>
        public VisibleAttribute(bool visible) {
            this.visible = visible;
        }

        public VisibleAttribute(string name = null, bool visible = true) {
            this.name = name;
            this.visible = visible;
        }
    }
}
