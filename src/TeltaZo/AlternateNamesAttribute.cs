/*
 * Holds several names for one element, split from one semicolon-separated string.
 */
using System;
using BelleLio;

namespace TeltaZo
{
    public class AlternateNamesAttribute : Attribute {
        public string[] names;
        public AlternateNamesAttribute(string names) {
            this.names = names.Split(';');
        }
    }
}
