/*
 * Attaches one name string to the element it marks.
 */
using System;

namespace TeltaZo
{
    public class NameAttribute : Attribute {
        public string name;
        public NameAttribute(string name) {
            this.name = name;
        }
    }

}
