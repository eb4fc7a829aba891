/*
 * Loads translated strings from an XML file or stream into a tree of nodes. Each string-entry
 * element holds one text per language under a key, and every other element becomes a child node.
 * Lookups go by dotted path through Translate or the indexer, or member by member through dynamic
 * access. Translate falls back once to the parent node. The language is picked each time a
 * StringItem is turned into a string, not at load time.
 */
using System.Dynamic;
using System.Xml;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Web.Helpers;
using System;
using BelleLio;

namespace TeltaZo {
    public class LocalizedStrings : DynamicObject {
        /// <summary>
        /// items holds this level's string entries by key, and children holds nested nodes by
        /// element name. path is the separator-joined element names from the root, and it is set
        /// only while parsing.
        /// </summary>
        internal LocalizedStrings parentStrings;
        internal string path = string.Empty;
        internal Dictionary<string, StringItem> items = new Dictionary<string, StringItem>();
        internal Dictionary<string, LocalizedStrings> children = new Dictionary<string, LocalizedStrings>();

        /// <summary>
        /// Construct with default LocalizedStrings.xml in the folder of executable file or in the folder of Strings of executable file.
        /// </summary>
        public LocalizedStrings() {
        }

        /// <summary>
        /// Construct with translation file.
        /// </summary>
        /// <param name="filename"></param>
        public LocalizedStrings(string filename) {
            // A missing or malformed file is ignored, which leaves an empty set whose lookups
            // return null.
            try {
                Read(filename);
            } catch {
            }
        }

        /// <summary>
        /// Construct with translation file stream.
        /// </summary>
        /// <param name="stream"></param>
        public LocalizedStrings(Stream stream) {
            Read(stream);
        }

        /// <summary>
        /// Parent node, used internal
        /// </summary>
        public LocalizedStrings parent {
            get {
                return parentStrings;
            }
            set {
                this.parentStrings = value;
            }
        }

        /// <summary>
        /// Load translations at runtime
        /// </summary>
        /// <param name="filename"></param>
        public void Load(string filename) {
            // items serves as the lock object, so two Load calls on the same instance do not
            // interleave. Both dictionaries are cleared first, so a failed read leaves the set
            // empty rather than half old and half new.
            lock (items) {
                this.items.Clear();
                this.children.Clear();
                try {
                    this.Read(filename);
                } catch {
                }
            }
        }

        /// <summary>
        /// Obtains the translation corresponding to the key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns>If the corresponding translation is not found, null is returned.</returns>
        public string Translate(string key) {
            // The last part of the key names a string and the parts before it name nested nodes.
            // For example, "a.b.c" goes to child a, then its child b, then string c.
            string value = Find(key, '.');

            if (value == null) {
                LocalizedStrings parent = this.parent;
                if (parent == null) {
                    return null;
                }
                // Only the direct parent is searched, with the same full key; the parent's own
                // parent is not consulted.
                value = parent.Find(key, '.');
            }

            return value;
        }

        private string Find(string path, char separator) {
            // Split always returns at least one element, so even an empty key reaches the lookup
            // as a single empty name.
            string[] keys = path.Split(separator);

            if (keys == null || keys.Length == 0) {
                return null;
            }

            LocalizedStrings ls = this;

            for (int i = 0; i < keys.Length; i++) {
                string key = keys[i];

                if (i == keys.Length - 1) {
                    if (!ls.items.ContainsKey(key)) {
                        return null;
                    }

                    return ls.items[key].ToString();
                }

                if (!ls.children.ContainsKey(key)) {
                    return null;
                }

                ls = ls.children[key];
            }

            return null;
        }

        /// <summary>
        /// Strings are checked before child nodes, so a name used for both returns the text. An
        /// unknown name gives null but still reports success, so dynamic access does not throw for
        /// a missing member.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result) {
            string name = binder.Name;

            if (items.ContainsKey(name)) {
                result = items[name].ToString();
                return true;
            }

            if (children.ContainsKey(name)) {
                result = children[name];
                return true;
            }

            result = null;
            return true;
        }

        /// <summary>
        /// Obtains the translation corresponding to the key.
        /// </summary>
        /// <param name="key"></param> 
        /// <returns>If the corresponding translation is not found, null is returned.</returns>
        public string this[string key] {
            get {
                return Translate(key);
            }
        }

        /// <summary>
        /// The total number of translations
        /// </summary>
        public int count {
            // Counts the strings on every level by recursing through all child nodes.
            get {
                int result = items.Count;
                foreach (LocalizedStrings child in children.Values) {
                    result += child.count;
                }
                return result;
            }
        }

        /// <summary>
        /// Load translations
        /// </summary>
        /// <param name="filename"></param>
        public void Read(string filename) {
            // Only items is cleared here. Existing children are kept and merged with the new
            // file's nodes unless Load cleared them first.
            items.Clear();

            XmlDocument document = new XmlDocument();
            // A null resolver stops the document from fetching external entities or DTDs while
            // loading.
            document.XmlResolver = null;
            try {
                // A failed load is retried once after one second; a second failure propagates to
                // the caller.
                document.Load(filename);
            } catch {
                Thread.Sleep(1000);
                document.Load(filename);
            }

            // Parsing starts at the single node matched by the RebuildVector(14420) XPath and
            // fills this instance as the root.
            ParseNode(document.SelectSingleNode(AssemblySite.RebuildVector(14420)), this);
        }

        /// <summary>
        /// Load translations
        /// </summary>
        /// <param name="stream"></param>
        public void Read(Stream stream) {
            items.Clear();

            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(stream);

            ParseNode(document.SelectSingleNode(AssemblySite.RebuildVector(14420)), this);
        }

        /// <summary>
        /// Elements named by RebuildVector(14437) are string entries. Any other element becomes a
        /// child node, reusing one that already exists, so repeated sections with the same name
        /// merge.
        /// </summary>
        private void ParseNode(XmlNode parentNode, LocalizedStrings target) {
            foreach (XmlNode node in parentNode.ChildNodes) {
                if (node.Name == AssemblySite.RebuildVector(14437)) {
                    ParseString(node, target);
                    continue;
                }
                LocalizedStrings ls;

                if (target.children.ContainsKey(node.Name)) {
                    ls = target.children[node.Name];
                } else {
                    ls = new LocalizedStrings();
                    ls.parent = target;
                    // At the root the child's path is just its name; below that it is the parent
                    // path, the RebuildVector(57) separator and the name.
                    ls.path = StringUti.IsNull(target.path) ? node.Name : target.path + AssemblySite.RebuildVector(57) + node.Name;
                    target.children[node.Name] = ls;
                }

                ParseNode(node, ls);
            }
        }

        private void ParseString(XmlNode stringNode, LocalizedStrings target) {
            // Entries without the key attribute are skipped. A repeated key reuses the existing
            // StringItem, so new languages add to it and a repeated language replaces the earlier
            // text.
            XmlAttribute keyAttribute = stringNode.Attributes[AssemblySite.RebuildVector(14450)];
            if (keyAttribute == null) {
                return;
            }

            string key = keyAttribute.Value;
            StringItem item;

            if (target.items.ContainsKey(key)) {
                item = target.items[key];
            } else {
                item = new StringItem();
                target.items[key] = item;
            }

            foreach (XmlNode node in stringNode.ChildNodes) {
                // Each child element's name is used as its language code. Nodes without attributes
                // fall through to the inner-text branch.
                XmlAttribute textAttribute = node.Attributes == null ? null : node.Attributes[AssemblySite.RebuildVector(14459)];

                if (textAttribute != null) {
                    // Attribute values pass through four substring replacements. Inner text is
                    // stored as is, and empty inner text is not stored.
                    item.vLocalizedString[node.Name] =
                        textAttribute.Value.Replace(AssemblySite.RebuildVector(1687), AssemblySite.RebuildVector(9034))
                        .Replace(AssemblySite.RebuildVector(1682), AssemblySite.RebuildVector(14468))
                        .Replace(AssemblySite.RebuildVector(1717), AssemblySite.RebuildVector(14471))
                        .Replace(AssemblySite.RebuildVector(14474), AssemblySite.RebuildVector(14485));
                } else if (!StringUti.IsNull(node.InnerText)) {
                    item.vLocalizedString[node.Name] = node.InnerText;
                }
            }
        }

        public class StringItem {
            public Dictionary<string, string> vLocalizedString;

            public StringItem() {
                vLocalizedString = new Dictionary<string, string>();
            }

            public StringItem(Dictionary<string, string> vLocalizedString) {
                this.vLocalizedString = vLocalizedString;
            }

            public override string ToString() {
                // An item with no languages returns null.
                string result = null;
                if (vLocalizedString.Count == 0)
                    return result;

                // The lookup order is the current culture's two-letter language, then the
                // RebuildVector(23875) entry, then whichever entry the dictionary yields first.
                if (vLocalizedString.ContainsKey(CultureUti.current.TwoLetterISOLanguageName))
                    result = vLocalizedString[CultureUti.current.TwoLetterISOLanguageName];
                else if (vLocalizedString.ContainsKey(AssemblySite.RebuildVector(23875)))
                    result = vLocalizedString[AssemblySite.RebuildVector(23875)];
                else
                    result = vLocalizedString.First().Value;

                // Text that starts with this marker is treated as a reference. Everything after
                // its first two characters is read as a file path, and the file's contents are
                // returned on every call.
                if (result.StartsWith(AssemblySite.RebuildVector(25344))) {
                    result = File.ReadAllText(result.Substring(2));
                }

                return result;
            }
        }
    }
}
