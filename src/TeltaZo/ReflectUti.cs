/*
 * Reflection helpers used across the program. They keep a registry from names to types, built
 * lazily from the loaded assemblies and from DLLs in the application folders. They also look up
 * attributes, read and write members while converting values to "empty" marker values, map enums
 * to and from names and texts, clone and compare objects, print diagnostic dumps and do base64
 * serialization. The two registry dictionaries are guarded by locking namesByType, and FindType,
 * TypeName, FindTypes and GetDerived call EnsureTypeMap before reading them. Member access goes
 * through FindField, which matches attribute-derived names and walks base types, while SetValue
 * passes every value through ConvertTo. CopyTo and Clone recurse into members marked for deep
 * copy, and EnumFromName caches its answers.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using BelleLio;

namespace TeltaZo {
    public static partial class ReflectUti {
        /// <summary>
        /// Public instance members. FlattenHierarchy only affects static members, so it adds
        /// nothing to instance lookups.
        /// </summary>
        public const BindingFlags defaultPublicBindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;

        /// <summary>
        /// Like the public set but with non-public members too; Create uses it so private and
        /// protected constructors are considered.
        /// </summary>
        public const BindingFlags defaultPrivateBindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        /// <summary>
        /// Maps registered names to types. A FindType miss stores null under the name, so later
        /// lookups of that name answer null without a rebuild. RegisterType can overwrite such a
        /// null entry because it tests with GetOrDefault rather than ContainsKey.
        /// </summary>
        private static Dictionary<string, Type> typesByName = new Dictionary<string, Type>();

        /// <summary>
        /// Maps each type back to its registered name. Its instance is also the lock for both maps,
        /// for registeredAssemblies and for rebuilds.
        /// </summary>
        private static Dictionary<Type, string> namesByType = new Dictionary<Type, string>();

        /// <summary>
        /// Assemblies by simple name, filled on the first FindAssembly call and never refreshed, so
        /// assemblies loaded afterwards are not found through it.
        /// </summary>
        private static Dictionary<string, Assembly> assembliesByName;

        /// <summary>
        /// Results of Attribute(Type, Type) keyed by the pair (type, attribute type), with misses
        /// stored as null; it is read and written under a lock on itself.
        /// </summary>
        private static Dictionary<Tuple<Type, Type>, object> attributeCache = new Dictionary<Tuple<Type, Type>, object>();
        /// <summary>
        /// Results of EnumFromName keyed by a StreamSerializer carrying type, text and ignoreCase;
        /// when two keys count as equal is decided by StreamSerializer itself.
        /// </summary>
        private static Dictionary<StreamSerializer, object> enumNameCache = new Dictionary<StreamSerializer, object>();

        /// <summary>
        /// Full names of assemblies already scanned, so each assembly is scanned once even when
        /// BuildTypeMap and the AssemblyLoad handler both reach it.
        /// </summary>
        private static HashSet<string> registeredAssemblies = new HashSet<string>();

        /// <summary>
        /// Set while BuildTypeMap runs, so a non-forced EnsureTypeMap called during a build returns
        /// at once instead of starting a second build.
        /// </summary>
        private static bool building = false;

        private static System.Random random = new Random();

        /// <summary>
        /// Shared empty arrays used by Create&lt;T&gt; to find and call a public parameterless
        /// constructor.
        /// </summary>
        private static Type[] emptyTypes = Type.EmptyTypes;

        internal static object[] emptyArgs = new object[0];

        /// <summary>
        /// Builds the registry at most once unless force is set. The unlocked check lets callers
        /// skip the lock once the map has entries, and the check under the lock stops a thread that
        /// waited from building again. A forced call rebuilds even while building is set.
        /// Exceptions from BuildTypeMap are swallowed, keeping whatever was registered before the
        /// failure, and finally resets building so a failure does not block later builds.
        /// </summary>
        private static void EnsureTypeMap(bool force) {
            if (!force && (typesByName.Count > 0 || building))
                return;

            lock (namesByType) {
                if (!force && (typesByName.Count > 0 || building))
                    return;
                building = true;
                try {
                    BuildTypeMap();
                    return;
                } catch (Exception) {
                    return;
                } finally {
                    building = false;
                }
            }
        }
        // mappa tutti i tipi per nome
        private static void BuildTypeMap() {
            // Gathers the assemblies to scan. When the AppSettings switch allows it, every DLL in
            // the private probing path and in the base directory is loaded by name. Native files
            // throw BadImageFormatException and are skipped; any other load error leaves
            // BuildTypeMap and is swallowed by EnsureTypeMap.
            List<Assembly> assemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
            if (AppSettings.GetSwitch(59087, true)) // può scandire cartelle extra?
                if (!AppDomain.CurrentDomain.RelativeSearchPath.IsNull())
                    Directory.GetFiles(AppDomain.CurrentDomain.RelativeSearchPath, "*.dll").ToList().ForEach(file => {
                        try {
                            AssemblyName assemblyName = AssemblyName.GetAssemblyName(file);
                            Assembly loaded = AppDomain.CurrentDomain.Load(assemblyName);
                            assemblies.Add(loaded);
                        } catch (BadImageFormatException) { // libreria nativa, non un assembly
                        }
                    });

            if (AppSettings.GetSwitch(59087, true)) // può scandire cartelle extra?
                if (!AppDomain.CurrentDomain.BaseDirectory.IsNull())
                    Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll").ToList().ForEach(file => {
                        try {
                            AssemblyName assemblyName = AssemblyName.GetAssemblyName(file);
                            Assembly loaded = AppDomain.CurrentDomain.Load(assemblyName);
                            assemblies.Add(loaded);
                        } catch (BadImageFormatException) { // libreria nativa, non un assembly
                        }
                    });

            // Fixed aliases and the short names of the basic types are registered before any
            // assembly. RegisterName keeps the first entry for a name, but it overwrites
            // namesByType every time, so after these lines int maps back to "Int32" and long to
            // "Int64", while "Copy" and "Image" still resolve forward to long.
            RegisterName("Stream", typeof(int));
            RegisterName("Copy", typeof(long));
            RegisterName("Report", typeof(double));
            RegisterName("ReportInfo", typeof(float));
            RegisterName("Object", typeof(decimal));
            RegisterName("Image", typeof(long));
            RegisterName("Table", typeof(string));
            RegisterName(typeof(int).Name, typeof(int));
            RegisterName(typeof(long).Name, typeof(long));
            RegisterName(typeof(double).Name, typeof(double));
            RegisterName(typeof(float).Name, typeof(float));
            RegisterName(typeof(decimal).Name, typeof(decimal));
            RegisterName(typeof(string).Name, typeof(string));
            RegisterName(typeof(bool).Name, typeof(bool));

            // Registers the entry and executing assemblies first, then every loaded assembly, then
            // the gathered list; RegisterAssembly skips repeats, so the overlap only costs a
            // lookup. GetEntryAssembly can return null when the process was started from unmanaged
            // code.
            if (Assembly.GetEntryAssembly() != null)
                RegisterAssembly(Assembly.GetEntryAssembly());
            RegisterAssembly(Assembly.GetExecutingAssembly());
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                RegisterAssembly(asm);

            foreach (Assembly asm in assemblies)
                RegisterAssembly(asm);
            // Assemblies loaded later are registered as they arrive. Each build, forced ones
            // included, attaches another handler; registeredAssemblies absorbs the repeated calls.
            AppDomain.CurrentDomain.AssemblyLoad += (sender, e) => RegisterAssembly(e.LoadedAssembly);
        }

        // da chiamare dopo aver caricato i plugin
        public static void RegisterAssembly(Assembly assembly) {
            // Skips null, assemblies whose full name starts with mscorlib or System, ones already
            // scanned and GAC ones, so framework types enter the registry only through the fixed
            // names in BuildTypeMap. An exception while registering one type is dropped and
            // scanning continues with the next type.
            lock (namesByType) {
                if (assembly == null || assembly.FullName.StartsWith("mscorlib") || assembly.FullName.StartsWith("System") || registeredAssemblies.Contains(assembly.FullName) || assembly.GlobalAssemblyCache)
                    return;
                registeredAssemblies.Add(assembly.FullName);
                foreach (Type t in assembly.GetTypesSecure()) {
                    try {
                        RegisterType(t);
                    } catch {
                    }
                }
            }
        }

        /// <summary>
        /// The first registration of a name wins; the reverse map always takes the latest name
        /// given for the type.
        /// </summary>
        private static void RegisterName(string name, Type type) {
            if (typesByName.ContainsKey(name)) // Verifica del Name, viene chiamatoanche su i tipi
                return;
            typesByName[name] = type;
            if (type != null)
                namesByType[type] = name;
        }

        /// <summary>
        /// Registers a type under its SerializeAttribute name or, only when that attribute is
        /// missing or unnamed, under its NameAttribute name. In both cases the type is also
        /// registered under each AlternateNamesAttribute name, and alternates are not written to
        /// namesByType. A type with none of these gets no entry. A name already bound to a non-null
        /// type is left alone, so the first assembly scanned keeps a contested name.
        /// </summary>
        private static void RegisterType(Type type) {
            if (type == null)
                return;
            string fullName = type.FullName;
            if (fullName.StartsWith("mscorlib"))
                return;
            // Returns early only when some registered name equal to the type's full name already
            // maps to a type; this method never registers full names itself.
            if (typesByName.GetOrDefault(fullName) != null)
                return;
            try {
                SerializeAttribute sa = type.Attribute<SerializeAttribute>();
                if (sa != null && !sa.name.IsNull()) {
                    if (typesByName.GetOrDefault(sa.name) == null) {
                        typesByName[sa.name] = type;
                        namesByType[type] = sa.name;
                    }
                } else {
                    NameAttribute na = type.Attribute<NameAttribute>();
                    if (na != null && !na.name.IsNull())
                        if (typesByName.GetOrDefault(na.name) == null) {
                            typesByName[na.name] = type;
                            namesByType[type] = na.name;
                        }
                }
            } catch {
            }
            try {
                AlternateNamesAttribute ana = type.Attribute<AlternateNamesAttribute>();
                if (ana != null) {
                    foreach (string an in ana.names)
                        if (typesByName.GetOrDefault(an) == null)
                            typesByName[an] = type;
                }
            } catch {
            }
        }

        /// <summary>
        /// Looks at NameAttribute before SerializeAttribute, the reverse of RegisterType. Without
        /// either attribute, onlyFriendly returns null for reference types other than string, while
        /// value types and string fall back to the CLR name. A null type gives Defs.NullText, or
        /// null with onlyFriendly.
        /// </summary>
        public static string FriendlyName(this Type type, bool onlyFriendly = false) {
            if (type == null) {
                if (!onlyFriendly)
                    return Defs.NullText;
                return null;
            }
            NameAttribute na = type.Attribute<NameAttribute>();
            if (na != null && !na.name.IsNull())
                return na.name;
            SerializeAttribute sa = type.Attribute<SerializeAttribute>();
            if (sa != null && !sa.name.IsNull())
                return sa.name;
            if (onlyFriendly && !type.IsValueType && type != typeof(string))
                return null;
            return type.Name;
        }

        /// <summary>
        /// Returns the registered name of the type (for int this is "Int32", see BuildTypeMap),
        /// else the CLR short name. A null type makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public static string TypeName(this Type type) {
            EnsureTypeMap(false);
            lock (namesByType) {
                if (namesByType.ContainsKey(type))
                    return namesByType[type];
            }
            return type.Name;
        }
        /// <summary>
        /// On a miss, forces one full rebuild while holding the lock; the lock is re-entrant, so
        /// EnsureTypeMap can take it again. A name still missing is stored with a null value, which
        /// makes ContainsKey true on later calls, so each unknown name costs at most one rebuild.
        /// </summary>
        public static Type FindType(string name) {
            if (name.IsNull())
                return null;
            EnsureTypeMap(false);
            lock (namesByType) {
                if (!typesByName.ContainsKey(name)) // re-try not found
                    EnsureTypeMap(true);
                if (typesByName.ContainsKey(name))
                    return typesByName[name];
                return typesByName[name] = null;
            }
        }
        // The type of that name where it fits the expected one (any type when none is expected).
        public static Type FindType(string name, Type expected) {
            // IsAssignableFrom accepts the found type itself, its subclasses and, for an
            // interface, its implementers.
            Type found = FindType(name);
            return found != null && (expected == null || expected.IsAssignableFrom(found)) ? found : null;
        }

        /// <summary>
        /// Matches registered names, not CLR names, against the pattern from WildcardToRegex. The
        /// entries are copied under the lock, so the lazy loop runs without holding it. Null
        /// entries left by FindType misses are yielded as null when their name matches, and a type
        /// with several names is yielded once per matching name.
        /// </summary>
        public static IEnumerable<Type> FindTypes(string search) {
            if (search.IsNull())
                yield break;
            string RegExp = search.WildcardToRegex();
            EnsureTypeMap(false);
            List<KeyValuePair<string, Type>> entries;
            lock (namesByType)
                entries = typesByName.ToList();
            foreach (KeyValuePair<string, Type> kvp in entries) {
                string name = kvp.Key;
                if (!System.Text.RegularExpressions.Regex.IsMatch(name, RegExp))
                    continue;
                yield return kvp.Value;
            }
        }
        /// <summary>
        /// The key is the simple name, the part of FullName before the first comma. When two loaded
        /// assemblies share it, the later one in GetAssemblies order is kept, and lookups are
        /// case-sensitive.
        /// </summary>
        public static Assembly FindAssembly(string Name) {
            if (assembliesByName == null) {
                // filled before it is shared, so no other thread reads it half built
                var byName = new Dictionary<string, Assembly>();
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) {
                    try {
                        byName[asm.FullName.Split(',')[0]] = asm;
                    } catch {
                    }
                }
                assembliesByName = byName;
            }
            if (assembliesByName.ContainsKey(Name))
                return assembliesByName[Name];
            return null;
        }

        /// <summary>
        /// def is used only when the sequence is null or empty: {3, 5} with def 10 gives 5, not 10.
        /// </summary>
        public static T Max<T>(this IEnumerable<T> enumerable, T def) {
            if (enumerable == null)
                return def;
            return enumerable.DefaultIfEmpty(def).Max();
        }
        /// <summary>
        /// The selector results are never compared with def. An empty or null sequence just returns
        /// def, and a non-empty one is enumerated twice, once by Any and once by Max.
        /// </summary>
        public static TResult Max<T, TResult>(this IEnumerable<T> enumerable, Func<T, TResult> func, TResult def) {
            if (enumerable == null || !enumerable.Any())
                return def;
            return enumerable.Max(func);
        }
        /// <summary>
        /// True when a type value can be assigned to parentType, which includes the type itself,
        /// its base classes and its implemented interfaces.
        /// </summary>
        public static bool IsOrSubclassOf(this Type type, Type parentType) {
            return parentType.IsAssignableFrom(type) || type.IsSubclassOf(parentType);
        }

        /// <summary>
        /// Scans the method's attributes, inherited ones included, without caching, and returns the
        /// first one whose class equals attr, derives from it, or is one of its base classes.
        /// </summary>
        public static object Attribute(this MethodInfo mi, Type attr) {
            if (mi == null)
                return null;
            foreach (Attribute a in mi.GetCustomAttributes(true)) {
                if (a.GetType().IsAssignableFrom(attr) || a.GetType().IsSubclassOf(attr))
                    return a;
            }
            return null;
        }
        /// <summary>
        /// Only types present in namesByType are examined, so a subclass without a registered name
        /// is not returned. The type itself is excluded because IsSubclassOf is strict.
        /// </summary>
        public static IEnumerable<Type> GetDerived(this Type type) {
            if (type == null)
                yield break;
            EnsureTypeMap(false);
            List<Type> types;
            lock (namesByType)
                types = namesByType.Keys.ToList();
            foreach (Type q in types) {
                if (!q.IsSubclassOf(type))
                    continue;
                yield return q;
            }
        }
        /// <summary>
        /// Writes the marker for "empty" that matches the member's type: int.MaxValue,
        /// long.MaxValue, NaN for float and double, decimal.MaxValue, and the Defs values for
        /// DateTime and TimeSpan. These are the values ConvertTo returns for missing input. Any
        /// other type is set to null, and an exception from that write is swallowed.
        /// </summary>
        public static void SetNull(this MemberInfo mi, object o) {
            if (mi.FieldType() == typeof(int)) {
                mi.SetValue(o, int.MaxValue);
                return;
            }
            if (mi.FieldType() == typeof(long)) {
                mi.SetValue(o, long.MaxValue);
                return;
            }
            if (mi.FieldType() == typeof(float)) {
                mi.SetValue(o, Single.NaN);
                return;
            }
            if (mi.FieldType() == typeof(double)) {
                mi.SetValue(o, Double.NaN);
                return;
            }
            if (mi.FieldType() == typeof(decimal)) {
                mi.SetValue(o, decimal.MaxValue);
                return;
            }
            if (mi.FieldType() == typeof(DateTime)) {
                mi.SetValue(o, Defs.NullDateTime);
                return;
            }
            if (mi.FieldType() == typeof(TimeSpan)) {
                mi.SetValue(o, Defs.NullTimeSpan);
                return;
            }
            try {
                mi.SetValue(o, null);
            } catch {
            }
        }

        /// <summary>
        /// Cached form of the attribute lookup. It finds the first attribute whose class equals
        /// attr, derives from it or is a base of it, and caches misses as null, so repeat calls for
        /// the same pair never touch reflection. The whole scan runs while holding the lock.
        /// </summary>
        public static object Attribute(this Type type, Type attr) {
            if (type == null)
                return null;
            var key = Tuple.Create(type, attr);
            lock (attributeCache) {
                if (attributeCache.ContainsKey(key))
                    return attributeCache[key];
                // nb attr potrebbe essere una interfaccia e non una Attribute, cerca in tutte
                foreach (Object a in type.GetCustomAttributes(true)) {
                    if (a.GetType().IsAssignableFrom(attr) || a.GetType().IsSubclassOf(attr))
                        return attributeCache[key] = a;
                }
                return attributeCache[key] = null;
            }
        }
        /// <summary>
        /// Uses the runtime type of o through the cached lookup; a null o throws.
        /// </summary>
        public static bool HasAttribute(this object o, Type attr) {
            return o.GetType().Attribute(attr) != null;
        }

        public static bool HasAttribute(this Type type, Type attr) {
            return type.Attribute(attr) != null;
        }

        /// <summary>A copy of a collection that other threads may change; empty when the copy fails.</summary>
        public static List<T> Secure<T>(IEnumerable<T> items) {
            try {
                return items.ToList();
            } catch (InvalidOperationException) {
                return new List<T>();
            }
        }

        public static bool HasAttribute<T>(this object o) where T : Attribute {
            return o.HasAttribute(typeof(T));
        }

        public static bool HasAttribute<T>(this Type type) where T : Attribute {
            return type.HasAttribute(typeof(T));
        }

        /// <summary>
        /// Goes through the uncached MemberInfo overload, which serves fields, properties and
        /// methods alike.
        /// </summary>
        public static bool HasAttribute<T>(this MemberInfo mi) where T : Attribute {
            return mi.Attribute<T>() != null;
        }

        // NB il meccanismo della cache degli attribute non funziona se cerchiamo gli attribute sulle proprietà (derivano da MethodInfo)
        public static T Attribute<T>(this Type type) where T : Attribute {
            // Scans the type's attributes, inherited ones included, with no caching, and returns
            // the matching one cast to T.
            Type tt = typeof(T);
            foreach (Attribute a in type.GetCustomAttributes(true)) {
                Type ft = a.GetType();
                if (ft == tt || ft.IsAssignableFrom(tt) || ft.IsSubclassOf(tt))
                    return a as T;
            }
            return null;
        }

        /// <summary>
        /// Same class test as the Type overload, applied to a method's attributes.
        /// </summary>
        public static T Attribute<T>(this MethodInfo mi) where T : Attribute {
            Type tt = typeof(T);
            foreach (Attribute a in mi.GetCustomAttributes(true)) {
                Type ft = a.GetType();
                if (ft == tt || ft.IsAssignableFrom(tt) || ft.IsSubclassOf(tt))
                    return a as T;
            }
            return null;
        }

        // Per cerca sia la prima sia la seconda:
        // mi.Attribute<NameAttribute>() ?? mi.Attribute<SerializeAttribute>();
        public static T Attribute<T>(this MemberInfo mi) where T : class {
            // T may be any class here, not only an Attribute. When T is an interface, the first
            // attribute whose class implements it is returned; otherwise the same class test as
            // the Type overload applies.
            if (typeof(T).IsInterface) {
                // E' una interfaccia, non sono sicuro che sia sufficiente cosi
                foreach (Attribute att in mi.GetCustomAttributes(true))
                    if (att.GetType().HasInterface(typeof(T)))
                        return att as T;
            } else {
                Type tt = typeof(T);
                foreach (Attribute a in mi.GetCustomAttributes(true)) {
                    Type ft = a.GetType();
                    if (ft == tt || ft.IsAssignableFrom(tt) || ft.IsSubclassOf(tt))
                        return a as T;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the first method with that name under the flags, in GetMethods order, which is
        /// not guaranteed. With overloads it is not controlled which one is returned, and
        /// parameters are not checked.
        /// </summary>
        public static MethodInfo StaticMethod(this Type type, string name, BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy) {
            foreach (MethodInfo mi in type.GetMethods(flags))
                if (mi.Name == name)
                    return mi;
            return null;
        }

        [Obsolete("usa Attribute(...")]
        public static T FindAttribute<T>(this MethodInfo mi) where T : Attribute {
            return mi.Attribute<T>();
        }

        [Obsolete("usa Attribute(...")]
        public static T FindAttribute<T>(this FieldInfo fi) where T : Attribute {
            return fi.Attribute<T>();
        }

        [Obsolete("usa Attribute(...")]
        public static T FindAttribute<T>(this PropertyInfo pi) where T : Attribute {
            return pi.Attribute<T>();
        }

        /// <summary>
        /// A null object, a missing member or a null value gives default(T). Otherwise the boxed
        /// value is cast directly, so it must be T itself or derive from it: an int member read as
        /// long throws InvalidCastException.
        /// </summary>
        public static T GetValue<T>(this object obj, string fieldName, BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy) {
            object v = obj.GetValue(fieldName, flags);
            if (v == null)
                return default(T);
            return (T)v;
        }
        /// <summary>
        /// The member is looked up with FindField on the runtime type of obj, so names from Name,
        /// Serialize or Visible attributes match. A failure while reading gives null.
        /// </summary>
        public static object GetValue(this object obj, string fieldName, BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy) {
            if (obj == null)
                return null;
            MemberInfo mi = obj.GetType().FindField(fieldName);
            if (mi == null)
                return null;

            return mi.GetValue(obj);
        }

        /// <summary>
        /// A null object gives default(T); a null value read for a value-type T throws on the
        /// unboxing cast.
        /// </summary>
        public static T GetValue<T>(this MemberInfo mi, object obj) {
            if (obj == null)
                return default(T);
            return (T)mi.GetValue(obj);
        }

        /// <summary>
        /// Converts with Convert.ChangeType rather than ConvertTo, so a value that is not
        /// IConvertible, or null for a value-type member, throws instead of becoming a marker
        /// value. A null object or a missing member is ignored.
        /// </summary>
        public static void SetObjectValue(this object obj, string fieldName, object value, BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy) {
            if (obj == null)
                return;
            MemberInfo mi = obj.GetType().FindField(fieldName);
            if (mi == null)
                return;
            mi.SetValue(obj, Convert.ChangeType(value, mi.FieldType()));
        }
        /// <summary>
        /// Fields always count as readable; properties answer through their getter; any other
        /// member kind gives false.
        /// </summary>
        public static bool CanRead(this MemberInfo mi) {
            try {
                if (mi is FieldInfo)
                    return true;
                PropertyInfo pi = mi as PropertyInfo;
                if (pi != null)
                    return pi.CanRead;
            } catch {
            }
            return false;
        }
        /// <summary>
        /// Fields always count as writable; properties answer by whether they have a setter; other
        /// members give false.
        /// </summary>
        public static bool CanWrite(this MemberInfo mi) {
            try {
                if (mi is FieldInfo)
                    return true;
                PropertyInfo pi = mi as PropertyInfo;
                if (pi != null)
                    return pi.CanWrite;
            } catch {
            }
            return false;
        }
        /// <summary>
        /// Reads a field or property. Other member kinds, and any exception such as a throwing
        /// getter or an indexer that needs arguments, give null.
        /// </summary>
        public static object GetValue(this MemberInfo mi, object o) {
            try {
                FieldInfo fi = mi as FieldInfo;
                if (fi != null)
                    return fi.GetValue(o);
                PropertyInfo pi = mi as PropertyInfo;
                if (pi != null)
                    return pi.GetValue(o);
            } catch {
            }
            return null;
        }
        /// <summary>
        /// Fields always report false, properties are read-only when they have no setter, and every
        /// other member kind reports true.
        /// </summary>
        public static bool IsReadOnly(this MemberInfo mi) {
            if (mi is FieldInfo)
                return false;
            PropertyInfo pi = mi as PropertyInfo;
            if (pi != null)
                return !pi.CanWrite;
            return true;
        }

        /// <summary>
        /// Converts the value to the member's type with ConvertTo before writing, so null or an
        /// unconvertible value becomes that type's marker, for example int.MaxValue for an int
        /// member. Properties without a setter and members that are neither field nor property are
        /// skipped silently. Exceptions from the write itself are not caught.
        /// </summary>
        public static void SetValue(this MemberInfo mi, object o, object value) {
            FieldInfo fi = mi as FieldInfo;
            if (fi != null) {
                fi.SetValue(o, value.ConvertTo(mi.FieldType()));
                return;
            }
            PropertyInfo pi = mi as PropertyInfo;
            if (pi != null) {
                if (pi.CanWrite)
                    pi.SetValue(o, value.ConvertTo(mi.FieldType()), null);
            }
        }

        /// <summary>
        /// When ConvertTo returns null for a non-nullable value-type T, such as bool, which
        /// ConvertTo has no case for, the cast throws.
        /// </summary>
        public static T ConvertTo<T>(this object value) {
            return (T)value.ConvertTo(typeof(T));
        }

        /// <summary>
        /// Returns defaultValue when IsNull reports the converted result as null. This is the case
        /// for null input, which ConvertTo turns into null or a marker value.
        /// </summary>
        public static T ConvertTo<T>(this object value, T defaultValue) {
            T v = (T)value.ConvertTo(typeof(T));
            if (!v.IsNull())
                return v;
            return defaultValue;
        }

        /// <summary>
        /// Converte i vari tipi di dato in base al tipo dell'oggetto da riempire
        /// Usata anche in library
        /// </summary>
        /// <param name="value"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static object ConvertTo(this object value, Type target) {
            // Nullable<T> targets are unwrapped and remembered, so failed conversions return null
            // for them instead of a marker.
            bool nullable = Nullable.GetUnderlyingType(target) != null;

            target = Nullable.GetUnderlyingType(target) ?? target;
            // null and DBNull skip every conversion and reach the markers at the end.
            if (value != null && value != DBNull.Value) {
                Type from = value.GetType();
                // A value already of the target type, or assignable to it, is returned as the same
                // object.
                if (from == target || target.IsAssignableFrom(from))
                    return value;
                // Numeric sources are cast, so fractions are truncated toward zero: 3.9 becomes 3
                // and -3.9 becomes -3. Strings go through ToInt. Any other source, such as bool,
                // gives null for int? and int.MaxValue for int.
                if (target == typeof(int)) {
                    if (value is double)
                        return (int)((double)value);
                    if (value is decimal)
                        return (int)((decimal)value);
                    if (value is float)
                        return (int)((float)value);
                    if (value is long)
                        return (int)((long)value);
                    if (value is int)
                        return value;
                    string s = value as string;
                    if (s != null)
                        return s.ToInt();
                    if (nullable)
                        return null;
                    return int.MaxValue;
                }
                // Same scheme as int, with long.MaxValue as the marker.
                if (target == typeof(long)) {
                    if (value is double)
                        return (long)((double)value);
                    if (value is decimal)
                        return (long)((decimal)value);
                    if (value is float)
                        return (long)((float)value);
                    if (value is long)
                        return (long)value;
                    if (value is int)
                        return (long)((int)value);
                    string s = value as string;
                    if (s != null)
                        return s.ToLong();
                    if (nullable)
                        return null;
                    return long.MaxValue;
                }
                if (target == typeof(double)) {
                    if (from == typeof(int))
                        return (double)((int)value);
                    if (from == typeof(long))
                        return (double)((long)value);
                    if (from == typeof(decimal))
                        return (double)((decimal)value);
                    if (from == typeof(float))
                        return (double)((float)value);
                    if (from == typeof(double))
                        return value;
                    string s = value as string;
                    if (s != null)
                        return s.ToDoubleUSA();
                    if (nullable)
                        return null;
                    return Double.NaN;
                }
                if (target == typeof(decimal)) {
                    if (from == typeof(int))
                        return (decimal)((int)value);
                    if (from == typeof(long))
                        return (decimal)((long)value);
                    if (from == typeof(double))
                        return (decimal)((double)value);
                    if (from == typeof(float))
                        return (decimal)((float)value);
                    if (from == typeof(decimal))
                        return value;
                    string s = value as string;
                    if (s != null)
                        return (decimal)s.ToDoubleUSA();
                    if (nullable)
                        return null;
                    return decimal.MaxValue;
                }
                // Mirrors double with Single.NaN as the marker; a double beyond the float range
                // becomes infinity.
                if (target == typeof(float)) {
                    if (from == typeof(int))
                        return (float)((int)value);
                    if (from == typeof(long))
                        return (float)((long)value);
                    if (from == typeof(decimal))
                        return (float)((decimal)value);
                    if (from == typeof(double))
                        return (float)((double)value);
                    if (from == typeof(float))
                        return value;
                    string s = value as string;
                    if (s != null)
                        return (float)s.ToDoubleUSA();
                    if (nullable)
                        return null;
                    return Single.NaN;
                }
                // Enum targets accept a name, matched by EnumFromName and returned directly even
                // when nothing matches (null). They also accept any primitive or decimal through
                // Convert.ToInt64, which rounds first, so 2.7 gives the member with value 3. Other
                // sources fall through to the end.
                if (target.IsEnum) {
                    string s = value as string;
                    if (s != null)
                        return EnumFromName(target, s);
                    if (from.IsPrimitive || from == typeof(decimal))
                        return Enum.ToObject(target, Convert.ToInt64(value));
                }
                // Only string sources are handled for TimeSpan and DateTime, and DateTime text is
                // parsed with the current culture. A failure inside Convert.ChangeType is dropped,
                // giving null for nullable targets or the Defs marker otherwise.
                if (target == typeof(TimeSpan)) {
                    if (from == typeof(string)) {
                        object o = null;
                        try {
                            o = Convert.ChangeType(value, target);
                        } catch {
                        }
                        if (o == null) {
                            if (nullable)
                                return null;
                            o = Defs.NullTimeSpan;
                        }
                        return o;
                    }
                }
                if (target == typeof(DateTime)) {
                    if (from == typeof(string)) {
                        object o = null;
                        try {
                            o = Convert.ChangeType(value, target);
                        } catch {
                        }
                        if (o == null) {
                            if (nullable)
                                return null;
                            o = Defs.NullDateTime;
                        }
                        return o;
                    }
                }
            }
            // Reached for null or DBNull input and for source and target pairs not handled above.
            // Targets without a marker, such as reference types, bool and enums, get null.
            if (nullable)
                return null;
            if (target == typeof(int))
                return int.MaxValue;
            if (target == typeof(long))
                return long.MaxValue;
            if (target == typeof(double))
                return Double.NaN;
            if (target == typeof(decimal))
                return decimal.MaxValue;
            if (target == typeof(float))
                return Single.NaN;
            if (target == typeof(DateTime))
                return Defs.NullDateTime;
            if (target == typeof(TimeSpan))
                return Defs.NullTimeSpan;
            return null;
        }

        /// <summary>
        /// Declared type of a field or property; null for any other member kind.
        /// </summary>
        public static Type FieldType(this MemberInfo mi) {
            FieldInfo fi = mi as FieldInfo;
            if (fi != null)
                return fi.FieldType;
            PropertyInfo pi = mi as PropertyInfo;
            if (pi != null)
                return pi.PropertyType;
            return null;
        }

        // field può contenere anche lo xpath come A.B.C.D
        public static MemberInfo FindField(this Type type, string field, BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy) {
            // A null type ends the search, which is how the walk up BaseType stops once it passes
            // object.
            if (type == null)
                return null;
            // A path splits at its first dot. For "A.B.C", A is found on this type, then "B.C" is
            // resolved on A's declared type, not on the runtime type of any value, and so on down
            // the path.
            int ix = field.IndexOf('.');
            if (ix >= 0) {
                // passato un field tipo field1.field2.filed3, va trattato come A->B->C
                string f1 = field.Substring(0, ix);
                MemberInfo mif = type.FindField(f1, flags);
                if (mif == null)
                    return null;
                // ricerca su field3 relativa a tipo di field2
                return mif.FieldType().FindField(field.Substring(ix + 1), flags);
            }

            // Members are compared through Name(null, true), so a member carrying a Name,
            // Serialize or Visible attribute is found by that name and not by its CLR name. Only
            // this level is listed; walking the base types reaches private members of base
            // classes, which GetMembers on a derived type does not return.
            foreach (MemberInfo fi in type.EnumFields(flags))
                if (fi.Name(null, true) == field)
                    return fi;
            // mi serve a trovare nella hierarchy
            return type.BaseType.FindField(field, flags);       // per cercare nelle classi base
        }
        /// <summary>
        /// A call passing only flags binds to Type's own GetFields, so this extension runs only
        /// when recursive is given. With recursive it walks every base type up to, but not
        /// including, object, and public inherited fields then appear once per level.
        /// </summary>
        public static IEnumerable<FieldInfo> GetFields(this Type type, BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy, bool recursive = false) {
            Type tt = type;
            while (tt != typeof(object) && tt != null) {
                FieldInfo[] fields = tt.GetFields(flags);
                for (int i = 0; i < fields.Length; i++) {
                    FieldInfo p = fields[i];
                    if (p == null)
                        continue;
                    yield return p;
                }
                if (!recursive)
                    break;
                tt = tt.BaseType;
            }
            yield break;
        }
        /// <summary>
        /// Fields and properties, indexers included, with base types only when recursive is set; as
        /// with GetFields, public inherited members repeat per level.
        /// </summary>
        public static IEnumerable<MemberInfo> EnumFields(this Type type, BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy, bool recursive = false) {
            Type tt = type;
            while (tt != typeof(object) && tt != null) {
                foreach (MemberInfo p in tt.GetMembers(flags).Where(e => e is FieldInfo || e is PropertyInfo)) {
                    yield return p;
                }
                if (!recursive)
                    break;
                tt = tt.BaseType;
            }
            yield break;
        }
        /// <summary>
        /// Instantiates the runtime type with Create, which throws when no usable constructor
        /// exists, then copies members with the same-type check on. onlyNamed defaults to false
        /// here but to true in CopyTo. A null source throws on GetType.
        /// </summary>
        public static T Clone<T>(this T source, BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy, bool recursive = true, bool deepCopy = false, bool onlyNamed = false) where T : class {
            object n = source.GetType().Create();
            source.CopyTo(n, flags, recursive, true, onlyNamed, deepCopy);
            return n as T;
        }
        // gestisce copie di primitive, enums, serialize, stringhe e cloning
        public static void CopyTo(this object source, object target, BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy, bool recursive = true, bool onlySameObject = true, bool onlyNamed = true, bool deepCopy = false) {
            // Nothing is copied, and OnAfterCopy is not called, when either object is null or,
            // with onlySameObject, when the runtime types differ.
            if (source == null || target == null || (onlySameObject && source.GetType() != target.GetType()))
                return;
            // Members come from SelectionManager for each runtime type and are paired by their
            // key, so two different types share only the members whose keys match. A source member
            // marked NotCopy is skipped.
            SelectionManager sourceFields = SelectionManager.Get(source.GetType(), false, onlyNamed);
            SelectionManager targetFields = SelectionManager.Get(target.GetType(), false, onlyNamed);
            foreach (KeyValuePair<string, SelectionManager.MemberEntry> kvp in sourceFields.members) {
                string field = kvp.Key;
                SelectionManager.MemberEntry targetEntry = targetFields.members.GetOrDefault(field);
                if (targetEntry == null)
                    continue;
                if (kvp.Value.member.HasAttribute<NotCopyAttribute>())
                    continue;

                SelectionManager.MemberEntry sourceEntry = kvp.Value;
                object o = sourceEntry.member.GetValue(source);
                MemberInfo mis = sourceEntry.member;
                MemberInfo mit = targetEntry.member;
                Type ft = mis.FieldType();
                // Plain assignment, sharing the reference, is used in these cases: null values,
                // value types and enums, strings, members declared with an interface type (not
                // classes), and class members not marked for deep copy, meaning no deepCopy
                // argument, no DeepCopy or Serialize attribute and a type that is not IDeepCopy.
                // When recursive is off, class-typed members in this branch are skipped instead of
                // shared.
                if (o == null || !ft.IsClass || ft == typeof(string) || (!deepCopy && !mis.HasAttribute<DeepCopyAttribute>() && !mis.HasAttribute<SerializeAttribute>() && !ft.HasInterface(typeof(IDeepCopy)))) {
                    if (ft.IsClass && ft != typeof(string) && !recursive)
                        continue;
                    mit.SetValue(target, o);
                    continue;
                }
                // Members marked for deep copy are not copied at all when recursive is off.
                if (!recursive)
                    continue;
                // Cloning di classi inner come Parameter, EntryFilter, invece le enum vanno nel primo caso e stringhe pure (sono classi ma sono sealed quindi non ce ne frega nulla)
                MethodInfo m = ft.GetMethod("Clone");
                // Type.GetMethod(string) finds a public Clone on the declared type. For arrays
                // this is Array.Clone, a shallow copy of the elements, and several public
                // overloads named Clone make the lookup throw AmbiguousMatchException.
                if (m != null) {
                    object rv = m.Invoke(o, null);
                    mit.SetValue(target, rv);
                    continue;
                }
                // Lists without a Clone method are rebuilt as a new instance of the declared
                // member type. Nulls, strings and value-type items are added as they are; every
                // other item becomes a fresh instance of its own runtime type, filled by a
                // recursive CopyTo with the same options.
                if (ft.HasInterface(typeof(IList))) {
                    IList lo = (IList)o;
                    IList lt = (IList)ft.Create();
                    foreach (object oo in lo) {
                        if (oo == null || oo is string || !oo.GetType().IsClass) {
                            lt.Add(oo);
                            continue;
                        }
                        object nlt = oo.GetType().Create();
                        if (nlt == null)
                            continue;
                        // per le classi deep cloniamo anche se non marcate per il package
                        oo.CopyTo(nlt, flags, recursive, onlySameObject, onlyNamed, deepCopy);
                        lt.Add(nlt);
                    }
                    mit.SetValue(target, lt);
                    continue;
                }
                {
                    // Any other class value is replaced by a new instance of its runtime type,
                    // filled recursively with the same options.
                    object nt = o.GetType().Create();
                    if (nt != null) {
                        o.CopyTo(nt, flags, recursive, onlySameObject, onlyNamed, deepCopy);
                        mit.SetValue(target, nt);
                    } else
                        mit.SetValue(target, null);
                }
            }
            // Runs at the end of every CopyTo call, nested ones included, so each copied inner
            // object is notified before its parent.
            IAfterCopy iacp = target as IAfterCopy;
            if (iacp != null)
                iacp.OnAfterCopy();
        }

        /// <summary>
        /// Prendo il costruttore con meno parametri per costruire la classe
        /// Non solo classi con un costruttore con zero parametri
        /// Se c'è un costruttore con un parametro mette il valore di default
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object Create(this Type type) {
            // Primitives are created as their zero value.
            if (type.IsPrimitive)
                return Activator.CreateInstance(type);
            // Takes the first constructor, public or not, that has no parameters or whose first
            // parameter is optional; for constructors written in C# that means all its parameters
            // are optional. Which of several such constructors wins depends on GetConstructors
            // order. A struct with no declared constructor of that shape, decimal for instance,
            // reaches the exception.
            ConstructorInfo ci = type.GetConstructors(defaultPrivateBindingFlags).FirstOrDefault(e => {
                ParameterInfo[] pis = e.GetParameters();
                if (pis == null || pis.Length == 0)
                    return true;
                if (pis[0].IsOptional)
                    return true;
                return false;
            });
            if (ci == null)
                throw new Exception("public ctor() o ctor(parameter = value, parameter = value, ...) obbligatori");
            ParameterInfo[] p = ci.GetParameters();
            // The parameterless case goes through Activator with nonPublic set, so private
            // constructors work. Otherwise each parameter gets its declared default: ctor(int size
            // = 10) is called with 10.
            if (p == null || p.Length == 0)
                return Activator.CreateInstance(type, true);
            object[] values = new object[p.Length];
            for (int t = 0; t < p.Length; t++)
                values[t] = p[t].DefaultValue;
            return ci.Invoke(values);
        }
        /// <summary>
        /// Activator picks the public constructor matching args; primitives ignore args and get
        /// their zero value.
        /// </summary>
        public static object Create(this Type type, params object[] args) {
            if (type.IsPrimitive)
                return Activator.CreateInstance(type);
            return Activator.CreateInstance(type, args);
        }
        /// <summary>
        /// Uses only a public parameterless constructor and returns null when there is none,
        /// instead of throwing like Create(Type).
        /// </summary>
        public static T Create<T>() where T : class {
            ConstructorInfo ci = typeof(T).GetConstructor(emptyTypes);
            if (ci == null)
                return null;
            return (T)ci.Invoke(emptyArgs);
        }

        /// <summary>
        /// Returns the first field or property whose type is exactly T and whose effective name
        /// equals name. The effective name starts as the CLR name, is replaced by the Serialize
        /// name if present, then by the Visible name if present, so Visible wins when both are set.
        /// Unlike Name(), NameAttribute is not consulted.
        /// </summary>
        public static T FindPropertyByName<T>(object o, string name, BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy) {
            if (o == null)
                return default(T);
            foreach (MemberInfo mi in o.GetType().EnumFields(flags)) {
                if (mi.FieldType() != typeof(T))
                    continue;
                string fieldName = mi.Name;
                SerializeAttribute sa = mi.Attribute<SerializeAttribute>();
                if (sa != null && !sa.name.IsNull())
                    fieldName = sa.name;
                VisibleAttribute va = mi.Attribute<VisibleAttribute>();
                if (va != null && !va.name.IsNull())
                    fieldName = va.name;
                if (fieldName != name)
                    continue;
                return (T)mi.GetValue(o);
            }
            return default(T);
        }

        /// <summary>
        /// Takes the name from the first attribute present in the order Name, Serialize, Visible,
        /// or Serialize, Name, Visible with preferSerialize. Only that first attribute is
        /// consulted: when it has no name, the CLR name stays, or null without acceptDefault.
        /// Example: a member total with [Name("Total")] and [Serialize("tot")] gives "Total", or
        /// "tot" with preferSerialize. A prefix is added only to a non-null name.
        /// </summary>
        public static string Name(this MemberInfo fi, string prefix = null, bool acceptDefault = true, bool preferSerialize = false) {
            string name = acceptDefault ? fi.Name : null;
            SerializeAttribute sa = fi.Attribute<SerializeAttribute>();
            NameAttribute na = fi.Attribute<NameAttribute>();
            VisibleAttribute va = fi.Attribute<VisibleAttribute>();
            if (preferSerialize) {
                if (sa != null)
                    name = sa.name.IsNull() ? name : sa.name;
                else if (na != null)
                    name = na.name.IsNull() ? name : na.name;
                else if (va != null) {
                    if (!va.name.IsNull())
                        name = va.name;
                }
            } else {
                if (na != null)
                    name = na.name.IsNull() ? name : na.name;
                else if (sa != null)
                    name = sa.name.IsNull() ? name : sa.name;
                else if (va != null) {
                    if (!va.name.IsNull())
                        name = va.name;
                }
            }
            if (!prefix.IsNull()) {
                if (!name.IsNull())
                    name = prefix + name;
            }
            return name;
        }
        /// <summary>
        /// Counts as null: null, DBNull, the marker values of int, double, decimal, float, DateTime
        /// and TimeSpan as judged by their own IsNull overloads, and Guid.Empty. Any other object
        /// counts as null only when its type has a public IsNull method without parameters that
        /// returns true; several public overloads named IsNull make GetMethod throw.
        /// </summary>
        public static bool IsNull(this object obj) {
            if (obj == null || obj == DBNull.Value)
                return true;
            Type t = obj.GetType();
            if (obj is int) {
                int ii = (int)obj;
                return ii.IsNull();
            }
            if (obj is double) {
                double dd = (double)obj;
                return dd.IsNull();
            }
            if (obj is decimal) {
                decimal dd = (decimal)obj;
                return dd.IsNull();
            }
            if (obj is float) {
                float ff = (float)obj;
                return ff.IsNull();
            }
            if (obj is DateTime) {
                DateTime dd = (DateTime)obj;
                return dd.IsNull();
            }
            if (obj is TimeSpan) {
                var dd = (TimeSpan)obj;
                return dd.IsNull();
            }
            if (obj is Guid) {
                var dd = (Guid)obj;
                return dd == Guid.Empty;
            }
            MethodInfo mi = t.GetMethod("IsNull");
            if (mi != null)
                return (bool)mi.Invoke(obj, null);
            return false;
        }

        public static string ToName(this Enum enumeration, bool useDefault = true) {
            return EnumToName(enumeration, useDefault);
        }

        /// <summary>
        /// enumeration può essere anche un numero convertito in enum ma senza nome
        /// </summary>
        /// <param name="enumeration"></param>
        /// <param name="useDefault"></param>
        /// <param name="textBeforeSerialize"></param>
        /// <returns></returns>
        public static string EnumToName(this object enumeration, bool useDefault = true, bool textBeforeSerialize = false) {
            // Non-enum values and null give null.
            if (enumeration == null)
                return null;
            Type type = enumeration.GetType();
            if (type == null || !type.IsEnum)
                return null;
            // GetMember looks up the text from ToString. A value that is no single member, such as
            // an undefined number 7 or a combination of flags, finds nothing and yields "7"
            // through ToString, or null without useDefault.
            MemberInfo[] members = enumeration.GetType().GetMember(enumeration.ToString());
            // Precedence is Name, then Serialize, then Text; textBeforeSerialize swaps the last
            // two, giving Name, Text, Serialize.
            if (members != null && members.Length > 0) {
                NameAttribute na = members[0].Attribute<NameAttribute>();
                if (na != null) {
                    string nan = na.name;
                    if (!nan.IsNull())
                        return nan;
                }
                if (!textBeforeSerialize) {
                    SerializeAttribute sa = members[0].Attribute<SerializeAttribute>();
                    if (sa != null) {
                        string san = sa.name;
                        if (!san.IsNull())
                            return san;
                    }
                }
                TextAttribute ta = members[0].Attribute<TextAttribute>();
                if (ta != null) {
                    string tat = ta.text;
                    if (!tat.IsNull())
                        return tat;
                }
                if (textBeforeSerialize) {
                    SerializeAttribute taa = members[0].Attribute<SerializeAttribute>();
                    if (taa != null) {
                        string tats = taa.name;
                        if (!tats.IsNull())
                            return tats;
                    }
                }
            }
            if (!useDefault)
                return null;
            return enumeration.ToString();
        }
        /// <summary>
        /// Precedence is Text, Description, Name, Serialize and then the identifier; unlike
        /// EnumToName it always falls back to ToString().
        /// </summary>
        public static string EnumToText(object enumeration) {
            if (enumeration == null)
                return null;
            Type type = enumeration.GetType();
            if (type == null || !type.IsEnum)
                return null;
            MemberInfo[] members = enumeration.GetType().GetMember(enumeration.ToString());
            if (members != null && members.Length > 0) {
                TextAttribute ta = members[0].Attribute<TextAttribute>();
                if (ta != null) {
                    string tat = ta.text;
                    if (!tat.IsNull())
                        return tat;
                }
                // se c'è l'attributo su non mi interessa usare la description
                DescriptionAttribute da = members[0].Attribute<DescriptionAttribute>();
                if (da != null) {
                    string dad = da.Description;
                    if (!dad.IsNull())
                        return dad;
                }
                NameAttribute na = members[0].Attribute<NameAttribute>();
                if (na != null) {
                    string nan = na.name;
                    if (!nan.IsNull())
                        return nan;
                }
                SerializeAttribute sa = members[0].Attribute<SerializeAttribute>();
                if (sa != null) {
                    string san = sa.name;
                    if (!san.IsNull())
                        return san;
                }

            }
            return enumeration.ToString();
        }

        // ritorna il primo che ha parama attivo e con valore = a oparam
        public static T FindEnumByParam<T>(string paramName, object oParam, T defaultValue) where T : struct,IConvertible {
            Type te = typeof(T);
            if (!te.IsEnum || paramName.IsNull() || oParam == null || !(oParam is IComparable))
                return defaultValue;
            foreach (Enum value in Enum.GetValues(te)) {
                // DaltaraUti.Param supplies each member's value for paramName; members without
                // one, or with a value that is not IComparable, are skipped.
                IComparable p = DaltaraUti.Param(value, paramName) as IComparable;
                if (p == null)
                    continue;
                // Built-in types throw ArgumentException from CompareTo when oParam is of another
                // type, for example an Int32 compared with an Int64. The first match in GetValues
                // order wins.
                if (p.CompareTo(oParam) == 0)
                    return (T)(object)value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Yields values in Enum.GetValues order, which sorts by the underlying values read as
        /// unsigned numbers, not by declaration, so -1 comes after 5. A non-enum T yields nothing.
        /// </summary>
        public static IEnumerable<T> EnumBrowse<T>() where T : struct,IConvertible {
            Type t = typeof(T);
            if (!t.IsEnum)
                yield break;
            foreach (Enum r in Enum.GetValues(t))
                yield return (T)(object)r;
        }

        public static IEnumerable<Enum> EnumBrowse(Type type) {
            if (!type.IsEnum)
                yield break;
            foreach (Enum r in Enum.GetValues(type))
                yield return r;
        }

        /// <summary>
        /// Position in GetValues order: for enum { A = 5, B = 1 } the order is B, A, so A has index
        /// 1. Two names sharing a value both report the first position, and an undefined value
        /// gives -1.
        /// </summary>
        public static int EnumIndex(this Enum enumeration) {
            if (enumeration == null)
                return -1;
            Type type = enumeration.GetType();
            if (type == null || !type.IsEnum)
                return -1;
            int n = 0;
            foreach (Enum r in Enum.GetValues(type)) {
                if (r.Equals(enumeration))
                    return n;
                n++;
            }
            return -1;
        }
        public static IEnumerable<T> EnumValues<T>() where T : Enum {
            Type t = typeof(T);
            foreach (Enum r in EnumValues(t))
                yield return (T)(object)r;
        }

        /// <summary>
        /// Empty for null and for non-enum types.
        /// </summary>
        public static IEnumerable<Enum> EnumValues(Type type) {
            if (type != null && type.IsEnum)
                foreach (Enum r in Enum.GetValues(type))
                    yield return r;
            yield break;
        }

        /// <summary>
        /// Vero se forceValue porta il primo valore in assenza dell'enum passato nel type
        /// Passare solo il nome (no giri strani) altrimenti rimane ignorato il serialize
        /// Se ignoreCase shippa anche una conversione forzata in minuscolo di text
        /// </summary>
        /// <param name="type"></param>
        /// <param name="text"></param>
        /// <param name="forceValue"></param>
        /// <param name="ignoreCase"></param>
        /// <returns></returns>
        public static object EnumFromName(Type type, string text, bool forceValue = false, bool ignoreCase = false) {
            if (type == null || !type.IsEnum || text.IsNull())
                return null;
            // With ignoreCase, both the text and each member name are lowercased with the current
            // culture before comparing.
            if (ignoreCase)
                text = text.ToLower();
            // A cached null cannot be told apart from a missing entry, so a text that matched
            // nothing is scanned again on every call.
            StreamSerializer key = new StreamSerializer { type = type, name = text, ignoreCase = ignoreCase };
            object cached;
            lock (enumNameCache) {
                cached = ReflectUti.enumNameCache.GetOrDefault(key);
            }
            if (cached != null)
                return cached;
            object first = null;

            object s = null;
            // Each member is compared through ToName, meaning its Name, Serialize or Text
            // attribute or else its identifier. A member with [Name("x")] matches "x" but not its
            // own identifier. first is the lowest value in GetValues order.
            foreach (Enum value in Enum.GetValues(type)) {
                if (first == null)
                    first = value;
                string v = value.ToName(true);
                if (ignoreCase)
                    v = v.ToLower();
                if (v.IsNull())
                    continue;
                if (v == text) {
                    lock (enumNameCache) {
                        ReflectUti.enumNameCache[key] = value;
                    }
                    return value;
                }
            }
            // With forceValue, an unknown text yields that first value, and the answer is cached
            // under the same key.
            s = forceValue ? first : null;
            lock (enumNameCache) {
                ReflectUti.enumNameCache[key] = s;
            }
            return s;
        }
        /// <summary>
        /// Runs without forceValue; an unknown text or a non-enum T gives defaultValue.
        /// </summary>
        public static T EnumFromName<T>(string text, T defaultValue, bool ignoreCase = false) {
            Type type = typeof(T);
            if (!type.IsEnum)
                return defaultValue;
            object value = EnumFromName(type, text, false, ignoreCase);
            if (value != null)
                return (T)value;
            return defaultValue;
        }
        /// <summary>
        /// Tries each member's Text attribute for an exact, case-sensitive match first, then the
        /// member identifier through Enum.IsDefined and Parse; Name and Serialize attributes are
        /// not consulted. With forceValue, a miss yields the value 0 even when no member has that
        /// value.
        /// </summary>
        public static object EnumFromText(Type type, string text, bool forceValue = false) {
            if (type == null || !type.IsEnum)
                return null;
            foreach (var v in Enum.GetValues(type)) {
                var ma = v.GetType().GetMember(v.ToString());
                if (ma != null && ma.Length > 0) {
                    if (ma[0].HasAttribute<TextAttribute>()) {
                        var ta = ma[0].Attribute<TextAttribute>();
                        if (ta != null) {
                            string ti = ta.text;
                            if (ti != null && ti == text)
                                return v;
                        }
                    }
                }
            }
            if (Enum.IsDefined(type, text))
                return Enum.Parse(type, text);

            if (!forceValue)
                return null;
            return Enum.ToObject(type, 0);
        }
        public static T EnumFromText<T>(string text, T defaultValue) {
            Type type = typeof(T);
            if (!type.IsEnum)
                return defaultValue;
            object o = EnumFromText(type, text);
            if (o != null)
                return (T)o;
            return defaultValue;
        }
        /// <summary>
        /// Both null counts as equal; one null, or different runtime types, counts as unequal.
        /// Lists compare their count and then their items in order: strings and value types with
        /// Equals, anything else recursively.
        /// </summary>
        public static bool IsEqualsTo(this object o1, object o2, BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy) {
            if (o1 == null && o2 == null)
                return true;
            if (o1 == null || o2 == null)
                return false;
            if (o1.GetType() != o2.GetType())
                return false;
            IList l1 = o1 as IList, l2 = o2 as IList;
            if (l1 != null) {
                if (l1.Count != l2.Count)
                    return false;
                for (int i = 0; i < l1.Count; i++)
                    if (l1[i] is string || l1[i] is ValueType ? !object.Equals(l1[i], l2[i]) : !l1[i].IsEqualsTo(l2[i], flags))
                        return false;
                return true;
            }
            // Walks from the runtime type up through its base types, stopping at object or
            // ValueType, and compares each level's fields. The flags include inherited public
            // fields, so those are compared again at every level. Properties are not compared.
            HashSet<Type> checks = new HashSet<Type>();

            checks.Add(typeof(object));
            checks.Add(typeof(ValueType));
            Type t = o1.GetType();
            while (!checks.Contains(t)) {
                checks.Add(t);
                foreach (var a in t.GetFields(flags)) {
                    var v1 = a.GetValue(o1);
                    var v2 = a.GetValue(o2);
                    // Class fields marked DeepCopy or Serialize are compared recursively. All
                    // other fields use object.Equals, which for classes without an Equals override
                    // means the same reference.
                    if (a.FieldType.IsClass && a.FieldType != typeof(string) && (a.HasAttribute<DeepCopyAttribute>() || a.HasAttribute<SerializeAttribute>())) {
                        if (!v1.IsEqualsTo(v2, flags))
                            return false;
                    } else {
                        if (!object.Equals(v1, v2))
                            return false;
                    }
                }
                t = t.BaseType;
            }
            return true;
        }

        // nb almeno alcune enum ritornano il text della classe base enum, comunque la text di enum funziona in tutti i casi visti
        public static string ToText(this Enum enumeration) {
            return EnumToText(enumeration);
        }
        /// <summary>
        /// Passed by ref through the recursive AppendTextView calls, so every level appends to one
        /// StringBuilder and one visited list.
        /// </summary>
        private struct TextViewState {
            public List<object> visited;
            public bool saveAllNames;
            public StringBuilder text;
        }
        // Stampa delle properties ricorsiva, a scopi diagnostici
        public static string ToTextView(this object obj, bool saveAllNames = false, int levelStart = 0) {
            TextViewState state;
            state.saveAllNames = saveAllNames;
            if (obj == null)
                return Defs.NullText;
            state.text = new StringBuilder();
            state.visited = new List<object>();
            // A levelStart above 0 gives the root a header line and subjects it to the naming rule
            // AppendTextView applies below the root.
            AppendTextView(null, obj, levelStart, ref state);
            state.visited.Clear();
            // Drops the last line break so the text does not end with an empty line; a result no
            // longer than one line break is left as it is.
            if (state.text.Length > System.Environment.NewLine.Length)
                state.text.Remove(state.text.Length - System.Environment.NewLine.Length, System.Environment.NewLine.Length);
            return state.text.ToString();
        }

        /// <summary>
        /// Passed by ref through the recursive AppendHtmlView calls, so all levels write into the
        /// same StringBuilder and visited list.
        /// </summary>
        private struct HtmlViewState {
            public List<object> visited;
            public bool saveAllNames;
            public StringBuilder html;
        }
        // Versione html
        public static string ToHtmlView(this object obj, bool saveAllNames = false) {
            HtmlViewState state;
            state.saveAllNames = saveAllNames;
            state.html = new StringBuilder();
            state.html.Append("<!DOCTYPE html><html><body>");
            state.html.Append("<table border=\"1\">");
            state.html.Append("<tr><td bgcolor=\"#CCFFFF\">" + "Name" + "</td><td bgcolor=\"#CCFFFF\">" + "Value" + "</td>" + "</tr>");
            state.visited = new List<object>();
            AppendHtmlView(null, obj, ref state);
            state.visited.Clear();
            state.html.Append("</table>");
            state.html.Append("</body></html");
            return state.html.ToString();
        }

        /// <summary>
        /// Walks the keys in the dictionary's enumeration order, so the cost grows with index; a
        /// negative or too large index gives default(TKey).
        /// </summary>
        public static TKey KeyAtIndex<TKey, TValue>(this Dictionary<TKey, TValue> dict, int index) {
            int ix = 0;
            foreach (TKey key in dict.Keys) {
                if (index == ix++)
                    return key;
            }
            return default(TKey);
        }

        public static TValue ValueAtIndex<TKey, TValue>(this Dictionary<TKey, TValue> dict, int index) {
            int ix = 0;
            foreach (TValue val in dict.Values) {
                if (index == ix++)
                    return val;
            }
            return default(TValue);
        }
        /// <summary>
        /// Uses the default equality comparer, so Equals overrides count; -1 when the value is
        /// absent.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> enumerable, T value) {
            int ix = 0;
            foreach (T tt in enumerable) {
                if (EqualityComparer<T>.Default.Equals(tt, value))
                    return ix;
                ix++;
            }
            return -1;
        }
        public static int IndexOf<T>(this IEnumerable<T> enumerable, Func<T, bool> func) {
            int ix = 0;
            foreach (T tt in enumerable) {
                if (func(tt))
                    return ix;
                ix++;
            }
            return -1;
        }
        public static TValue ValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue defaultValue = default(TValue)) {
            if (!dict.ContainsKey(key))
                return defaultValue;
            return dict[key];
        }

        /// <summary>
        /// Value-type values are copied as they are. Class values become fresh instances filled by
        /// CopyTo with its defaults, so their own reference members stay shared unless marked for
        /// deep copy.
        /// </summary>
        public static Dictionary<TKey, TValue> Clone<TKey, TValue>(this Dictionary<TKey, TValue> source) where TValue : new() {
            var ret = new Dictionary<TKey, TValue>();
            foreach (var kvp in source) {
                TValue v = kvp.Value;
                if (v != null && v.GetType().IsClass) { // value types are copied as they are
                    v = (TValue)v.GetType().Create(); // the value's own class, so CopyTo copies its members
                    kvp.Value.CopyTo(v);
                }
                ret[kvp.Key] = v;
            }
            return ret;
        }
        /// <summary>
        /// Compares by reference, since TValue is a class, and returns the position in Values order
        /// or -1.
        /// </summary>
        public static int IndexOf<TKey, TValue>(this Dictionary<TKey, TValue> source, TValue o) where TValue : class {
            int ix = 0;
            foreach (var v in source.Values) {
                if (v == o)
                    return ix;
                ix++;
            }
            return -1;
        }
        /// <summary>
        /// An index out of range gives default(TKey), which is null for reference keys and then
        /// makes Remove throw ArgumentNullException.
        /// </summary>
        public static void RemoveAt<TKey, TValue>(this Dictionary<TKey, TValue> source, int index) where TValue : class {
            TKey key = source.KeyAtIndex(index);
            source.Remove(key);
        }
        /// <summary>
        /// Strings, nulls and value-type items are kept as they are. Other items use their
        /// ICloneable&lt;T&gt;.Clone when they implement it, otherwise a new instance of the item's
        /// class filled by CopyTo with its defaults.
        /// </summary>
        public static List<T> Clone<T>(this List<T> list) {
            List<T> l = new List<T>();
            foreach (T v in list) {
                T va = v;
                if (v != null && !(v is string) && v.GetType().IsClass) {
                    if (v is ICloneable<T>)
                        va = ((ICloneable<T>)va).Clone();
                    else {
                        T n = (T)v.GetType().Create(); // the item's own class, so CopyTo copies its members
                        va.CopyTo(n);
                        va = n;
                    }
                }
                l.Add(va);
            }
            return l;
        }
        // parte da type e cerca i campi
        public static object GetField(this Type type, object o, string fieldName) {
            if (o == null)
                return null;
            MemberInfo mi = type.FindField(fieldName);
            if (mi == null)
                throw new Exception("Campo non trovato");
            return mi.GetValue(o);
        }
        public static T GetField<T>(this Type type, object o, string fieldName, T defaultValue = default(T)) {
            if (o == null)
                return defaultValue;
            MemberInfo mi = type.FindField(fieldName);
            if (mi == null)
                return defaultValue;
            return (T)mi.GetValue(o);
        }

        // methods on list
        public static bool AddSecure<T>(this List<T> list, T item) where T : class {
            if (item == null)
                return false;
            list.Add(item);
            return true;
        }

        /// <summary>
        /// Counts primitives, enums and string; decimal, DateTime and other structs do not count.
        /// </summary>
        public static bool IsNative(this Type type) {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string))
                return true;
            return false;
        }

        /// <summary>
        /// A missing key returns the value of the first key in enumeration order; an empty
        /// dictionary returns default(TValue).
        /// </summary>
        public static TValue GetOrFirst<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key) {
            if (dict.Count == 0)
                return default(TValue);
            if (!dict.ContainsKey(key))
                return dict[dict.Keys.First()];
            return dict[key];
        }
        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue defaultValue = default(TValue)) {
            TValue value;
            if (!dict.TryGetValue(key, out value))
                return defaultValue;
            return value;
        }
        /// <summary>
        /// A ConcurrentDictionary is removed from through TryRemove in one step; other dictionaries
        /// are checked for the key first.
        /// </summary>
        public static void RemoveOrSkip<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key) {
            ConcurrentDictionary<TKey, TValue> cd = dict as ConcurrentDictionary<TKey, TValue>;
            if (cd != null) {
                TValue rv;
                cd.TryRemove(key, out rv);
                return;
            }

            if (!dict.ContainsKey(key))
                return;

            dict.Remove(key);
        }

        /// <summary>
        /// Removes only the first occurrence, located by the list's own IndexOf.
        /// </summary>
        public static void RemoveOrSkip<T>(this List<T> list, T o) {
            int index = list.IndexOf(o);
            if (index < 0)
                return;
            list.RemoveAt(index);
        }

        // serializza una classe in formato base64
        public static string Serialize(this object obj) {
            // bool arrays are packed eight to a byte behind a header byte that holds the number of
            // unused bits in the last byte.
            bool[] bo = obj as bool[];
            if (bo != null) {
                // Example: {true, false, true} needs 1 + (3 + 7) / 8 = 2 bytes, rest is 3, the
                // header is 8 - 3 = 5, and the data byte is 1<<7 | 1<<5 = 160. An empty array is
                // the single byte 0.
                var bpa = new byte[1 + (bo.Length + 7) / 8];
                var rest = (byte)(bo.Length % 8);
                bpa[0] = rest > 0 ? (byte)(8 - rest) : (byte)0; // padding bits
                int ix = 0;
                foreach (var b in bo) {
                    // Subtraction binds tighter than shift, so the bit is 1 << (7 - ix % 8), and
                    // item 0 lands in the highest bit.
                    if (b)
                        bpa[1 + ix / 8] |= (byte)(1 << 7 - (ix % 8));
                    ++ix;
                }
                return Convert.ToBase64String(bpa);
            }

            // Everything else goes through BinaryFormatter, which throws SerializationException
            // for types not marked serializable.
            using (MemoryStream ms = new MemoryStream()) {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, obj);
                return Convert.ToBase64String(ms.ToArray());
            }
        }
        public static T Deserialize<T>(this string text) where T : class {
            if (typeof(T) == typeof(bool[])) {
                var bpa = Convert.FromBase64String(text);
                // The length is recovered from the header: 2 bytes with header 5 give (2 - 1) * 8
                // - 5 = 3 items.
                var bo = new bool[(bpa.Length - 1) * 8 - bpa[0]];
                for (int i = 0; i < bpa.Length - 1; ++i)
                    for (int j = 0; j < 8 && i * 8 + j < bo.Length; ++j)
                        bo[i * 8 + j] = (bpa[i + 1] & (1 << 7 - j)) != 0;
                return bo as T;
            }
            // Other types use the BinaryFormatter path; a result of another type becomes null
            // through the as cast.
            return text.Deserialize() as T;
        }
        public static object Deserialize(this string text) {
            // The text must be valid base64 holding a BinaryFormatter stream; the object graph is
            // rebuilt with the types recorded in the stream.
            using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(text))) {
                BinaryFormatter bf = new BinaryFormatter();
                return bf.Deserialize(ms);
            }
        }
        public static HashSet<T> ToHashSet<T>(this List<T> list) {
            HashSet<T> set = new HashSet<T>();
            foreach (T t in list) {
                set.Add(t);
            }
            return set;
        }
        /// <summary>
        /// The key member defaults to "Id" and must be declared as int.
        /// </summary>
        public static Dictionary<int, TValue> ToDictionary<TValue>(this List<TValue> list, string keyName = "Id") {
            return list.ToDictionary<int, TValue>(keyName);
        }

        public static DictionaryList<int, TValue> ToDictionaryList<TValue>(this List<TValue> list, string keyName = "Id") {
            return list.ToDictionaryList<int, TValue>(keyName);
        }

        /// <summary>
        /// The key member is found by FindField on TValue, so attribute names match, and its
        /// declared type must be exactly TKey or this throws. Items sharing a key keep the last
        /// one, and a null item is stored under default(TKey), which is 0 for int keys.
        /// </summary>
        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<TValue> list, string keyName) {
            if (list == null)
                return null;
            MemberInfo mi = typeof(TValue).FindField(keyName);
            if (mi == null)
                throw new Exception("keyName not found");
            if (mi.FieldType() != typeof(TKey))
                throw new Exception("keyName type differs from Key");
            Dictionary<TKey, TValue> d = new Dictionary<TKey, TValue>();
            foreach (TValue tt in list)
                d[mi.GetValue<TKey>(tt)] = tt;
            return d;
        }

        /// <summary>
        /// Same rules as ToDictionary, filling a DictionaryList instead.
        /// </summary>
        public static DictionaryList<TKey, TValue> ToDictionaryList<TKey, TValue>(this IEnumerable<TValue> list, string keyName) {
            if (list == null)
                return null;
            MemberInfo mi = typeof(TValue).FindField(keyName);
            if (mi == null)
                throw new Exception("keyName not found");
            if (mi.FieldType() != typeof(TKey))
                throw new Exception("keyName type differs from Key");
            DictionaryList<TKey, TValue> d = new DictionaryList<TKey, TValue>();
            foreach (TValue tt in list)
                d[mi.GetValue<TKey>(tt)] = tt;
            return d;
        }

        public static IEnumerable<Type> GetTypesSecure(this Assembly asm, bool exportedOnly = false) {
            // Dynamic assemblies are skipped, since GetExportedTypes is not supported on them.
            if (asm == null || asm.IsDynamic)
                yield break;
            List<Type> alltypes = new List<Type>();


            // Types are collected before the first yield because C# does not allow yield return
            // inside a try block that has a catch clause. The loading runs on the first MoveNext,
            // not when the method is called.
            try {
                Type[] types = exportedOnly ? asm.GetExportedTypes() : asm.GetTypes();
                for (int ti = 0; ti < types.Length; ti++) {
                    Type type = types[ti];
                    alltypes.Add(type);
                }
            } catch (ReflectionTypeLoadException rtle) {
                // Keeps the types that did load; ReflectionTypeLoadException.Types holds null for
                // the ones that failed. Any other error yields no types.
                try {
                    foreach (Type type in rtle.Types.Where(t => t != null))
                        alltypes.Add(type);
                } catch {
                }
            } catch {
            }
            foreach (Type type in alltypes) {
                yield return type;
            }
        }

        // Verifica della versione di un assembly
        public static FileVersionInfo VersionInfo(this Assembly assembly) {
            // Reads the version resources of the file the assembly was loaded from.
            return FileVersionInfo.GetVersionInfo(assembly.Location);
        }

        /// <summary>
        ///  Cast intellient of enums, strings, ints, do not use Convert.ChangeType
        /// </summary>
        /// <param name="value"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object ChangeType(object value, Type type) {
            if (value == null)
                return null;

            // Enums are matched through the text of value, so a number finds a member only if that
            // member's name equals the number's text; a miss gives null.
            if (type.IsEnum)
                return ReflectUti.EnumFromName(type, value.ToString());
            if (type == typeof(int))
                return value.GetValueAsInt();
            if (type == typeof(long))
                return value.GetValueAsLong();
            if (type == typeof(double))
                return value.GetValueAsReal();
            if (type == typeof(decimal))
                return value.GetValueAsDecimal();
            if (type == typeof(float))
                return (float)value.GetValueAsReal();
            // Enum values become text through ToName, so attribute names come first. Targets other
            // than the listed ones give null.
            if (type == typeof(string)) {
                if (value.GetType().IsEnum)
                    return ((Enum)value).ToName();
                return value.GetValueAsString();
            }
            return null;
        }

        /// <summary>
        /// Item type of the first generic IList&lt;T&gt; the list's class implements, for example
        /// int for List&lt;int&gt; or int[]; a list implementing only non-generic IList gives null.
        /// </summary>
        public static Type GetImplementedType(this IList list) {
            if (list == null)
                return null;
            foreach (Type t in list.GetType().GetInterfaces()) {
                if (t.IsGenericType) {
                    if (t.GetGenericTypeDefinition() == typeof(IList<>)) {
                        return t.GetGenericArguments()[0];
                    }
                }
            }
            return null;
        }
        // Key and value types, also of a dictionary derived from a generic one; a non-generic one holds objects.
        public static Type[] GetImplementedTypes(this IDictionary dictionary) {
            return dictionary.GetType().GetInterface(typeof(IDictionary<,>).Name)?.GetGenericArguments() ?? new[] { typeof(object), typeof(object) };
        }

        [Obsolete("Usa GetOrDefault")]
        public static V Find<K, V>(this IDictionary<K, V> d, K key) {
            return d.GetOrDefault(key);
        }

        /// <summary>
        /// BindingFlags.Default stands for instance methods, public or not. With types, the
        /// overload matching those parameter types is chosen; without types, several overloads of
        /// the name make the lookup throw AmbiguousMatchException.
        /// </summary>
        public static MethodInfo GetMethod(this Type type, string name, BindingFlags flags = BindingFlags.Default, Type[] types = null) {
            if (flags == BindingFlags.Default)
                flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod;
            if (types == null)
                return type.GetMethod(name, flags);
            return type.GetMethod(name, flags, null, types, null);
        }
        public static bool HasMethod(this Type type, string name, BindingFlags flags = BindingFlags.Default, Type[] types = null) {
            return type.GetMethod(name, flags, types) != null;
        }

        public static MethodInfo GetMethod(this object obj, string name, BindingFlags flags = BindingFlags.Default, Type[] types = null) {
            if (obj == null)
                return null;
            if (flags == BindingFlags.Default)
                flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod;
            // Only methods carrying a NameAttribute whose name equals name are considered, not CLR
            // method names.
            foreach (MethodInfo mi in obj.GetType().GetMethods(flags)) {
                var n = mi.GetCustomAttribute<NameAttribute>();
                if (n == null || n.name != name)
                    continue;
                // With types, parameter i must accept argument type i, where typeof(object) stands
                // for a null argument and matches any parameter, and parameters beyond the given
                // arguments must be optional. Example: {object, int} matches a method (string
                // path, int count).
                if (types != null) {
                    ParameterInfo[] parameters = mi.GetParameters();
                    if (parameters == null || parameters.Length < types.Length)
                        continue;
                    bool match = true;
                    for (int i = 0; i < parameters.Length && match; i++) {
                        ParameterInfo parameter = parameters[i];
                        Type argType = types.Length > i ? types[i] : null;
                        if (argType == null) {
                            if (parameter.IsOptional)
                                continue;
                            match = false;
                            continue;
                        }
                        if (argType != typeof(object) && !argType.IsOrSubclassOf(parameter.ParameterType)) // object: argomento null
                            match = false;
                    }
                    if (!match)
                        continue;
                }
                return mi;
            }
            // Only when types are given does the search fall back to the CLR method name, using
            // the same flags and argument types. Without types, a method lacking a matching
            // NameAttribute is not found.
            if (types != null)
                return obj.GetType().GetMethod(name, flags, types);
            return null;
        }
        /// <summary>
        /// NameAttribute names are tried first, then the CLR event name.
        /// </summary>
        public static EventInfo GetEvent(this object obj, string name, BindingFlags flags = BindingFlags.Default) {
            if (obj == null)
                return null;
            if (flags == BindingFlags.Default)
                flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod;
            foreach (EventInfo ev in obj.GetType().GetEvents(flags)) {
                var na = ev.GetCustomAttribute<NameAttribute>();
                if (na == null || na.name != name)
                    continue;
                return ev;
            }
            return obj.GetType().GetEvent(name, flags);
        }
        public static bool HasMethod(this object obj, string name, BindingFlags flags = BindingFlags.Default, Type[] types = null) {
            return obj.GetMethod(name, flags, types) != null;
        }

        /// <summary>
        /// Argument types come from the runtime types of the arguments, with object for nulls, and
        /// are resolved through GetMethod(object). With no arguments, only methods whose parameters
        /// are all optional match. A missing method throws, and an exception inside the target
        /// reaches the caller wrapped in TargetInvocationException. A void method returns null,
        /// which throws when T is a value type.
        /// </summary>
        public static T Invoke<T>(this object obj, string name, params object[] parameters) {
            if (obj == null)
                return default(T);
            Type[] xType = new Type[parameters.Length];
            int ix = 0;
            foreach (object o in parameters)
                xType[ix++] = o == null ? typeof(object) : o.GetType();
            MethodInfo mi = obj.GetMethod(name, BindingFlags.Default, xType);
            if (mi == null)
                throw new Exception("Metodo " + name + " non trovato");
            return (T)mi.Invoke(obj, parameters);
        }
        /// <summary>
        /// Same resolution as Invoke&lt;T&gt;, with the result discarded.
        /// </summary>
        public static void Invoke(this object obj, string name, params object[] parameters) {
            if (obj == null)
                return;
            Type[] xType = new Type[parameters.Length];
            int ix = 0;
            foreach (object o in parameters)
                xType[ix++] = o == null ? typeof(object) : o.GetType();
            MethodInfo mi = obj.GetMethod(name, BindingFlags.Default, xType);
            if (mi == null)
                throw new Exception("Metodo " + name + " non trovato");
            mi.Invoke(obj, parameters);
        }

        /// <summary>
        /// Like Invoke&lt;T&gt;, but a missing method gives default(T); exceptions from the method
        /// itself still propagate.
        /// </summary>
        public static T InvokeIfExist<T>(this object obj, string name, params object[] parameters) {
            if (obj == null)
                return default(T);
            Type[] xType = new Type[parameters.Length];
            int ix = 0;
            foreach (object o in parameters)
                xType[ix++] = o == null ? typeof(object) : o.GetType();
            MethodInfo mi = obj.GetMethod(name, BindingFlags.Default, xType);
            if (mi == null)
                return default(T);
            return (T)mi.Invoke(obj, parameters);
        }

        public static T Find<T>(this IEnumerable<T> source, Func<T, bool> predicate, T def = default(T)) {
            foreach (T l in source)
                if (predicate(l))
                    return l;
            return def;
        }

        public static bool Contains<T>(this IEnumerable<T> source, Func<T, bool> predicate) {
            foreach (T l in source)
                if (predicate(l))
                    return true;
            return false;
        }

        /// <summary>
        /// Enumerates to the end without keeping items, so a lazy iterator runs all its side
        /// effects; Consume does the same.
        /// </summary>
        public static void Flush<T>(this IEnumerable<T> e) {
            foreach (T val in e) {
            }
        }
        public static void Consume<T>(this IEnumerable<T> e) {
            foreach (T val in e) {
            }
        }
        /// <summary>
        /// Resizes to exactly size. A list of 5 with size 3 loses its last 2 items; with size 7 it
        /// gets 2 copies of defValue appended, the same reference when defValue is an object.
        /// </summary>
        public static void Dim<T>(this List<T> list, int size, T defValue = default(T)) {
            if (list.Count > size)
                list.RemoveRange(size, list.Count - size);
            else if (list.Count < size)
                list.AddRange(Enumerable.Repeat(defValue, size - list.Count));
        }

        /// <summary>
        /// Any exception from method gives def instead.
        /// </summary>
        public static T SecureResult<T>(this Func<T> method, T def = default(T)) {
            try {
                return method();
            } catch {
                return def;
            }
        }

        public static T IsNull<T>(this Nullable<T> v, T defValue) where T : struct {
            if (!v.HasValue)
                return defValue;
            return v.Value;
        }

        private static void AppendTextView(string name, object value, int level, ref TextViewState state) {
            // visited stops an object from being printed twice and breaks reference cycles.
            // List.Contains uses Equals, so distinct objects that compare equal count as the same.
            if (state.visited.Contains(value) || value == null)
                return;
            state.visited.Add(value);
            Type type = value.GetType();
            SerializeAttribute sa = type.Attribute<SerializeAttribute>();
            // Below the root, an unnamed object prints only when it has a Serialize attribute,
            // implements ISolution or saveAllNames is set. List items are named "[i]", so they
            // always pass.
            if (level > 0)
                if (name.IsNull() && !state.saveAllNames && sa == null && !type.HasInterface(typeof(ISolution)))
                    return;
            // Child levels get a header line with their name and Serialize name, and member lines
            // are indented by the tabs plus four spaces; the root gets no header.
            string margin = new string('\t', level);
            if (level > 0) {
                if (name != null)
                    state.text.AppendLine(margin + name + (sa != null ? "(" + sa.name + ")" : string.Empty));
                else if (sa != null)
                    state.text.AppendLine(margin + sa.name);
                ++level;
            }
            margin += "    ";
            // First pass: public instance members, inherited ones included, print as name = value
            // when they are value types, strings or null class references. Values IsNull treats as
            // null, the marker numbers included, print as Defs.NullText.
            foreach (MemberInfo fi in type.EnumFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy)) {
                Type ft = fi.FieldType();
                object ov = fi.GetValue(value);
                bool on = ov.IsNull();
                try {
                    if (ft.IsClass && ft != typeof(string) && !on)
                        continue;
                } catch {
                    continue;
                }
                string fieldName = fi.Name(null, true);
                if (fieldName == null)
                    continue;
                if (on)
                    ov = Defs.NullText;
                state.text.AppendLine(String.Format("{0} {1} = {2}", margin, fieldName, ov));
            }
            // Second pass recurses into non-null class members: lists as bracketed blocks of
            // numbered items, other objects under their member name one level deeper.
            foreach (MemberInfo fi in type.EnumFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy)) {
                Type ft = fi.FieldType();
                object ov = fi.GetValue(value);
                bool vn = ov.IsNull();
                if (!ft.IsClass || ft == typeof(string) || vn)
                    continue;
                string fieldName = fi.Name(null, true);
                if (fieldName == null)
                    continue;
                IList il = ov as IList;
                if (il != null) {
                    state.text.AppendLine(margin + fieldName + " [");
                    int ki = 0;
                    foreach (object item in il)
                        AppendTextView(String.Format("[{0}]", ki++), item, level + 1, ref state);
                    state.text.AppendLine(margin + "]");
                } else {
                    state.text.AppendLine(margin + fieldName);
                    AppendTextView(null, ov, level + 1, ref state);
                }
            }
            state.visited.Add(value);
        }

        private static void AppendHtmlView(string name, object value, ref HtmlViewState state) {
            if (state.visited.Contains(value) || value == null)
                return;

            state.visited.Add(value);
            Type type = value.GetType();
            SerializeAttribute sa = type.Attribute<SerializeAttribute>();
            // Unlike the text view, this rule applies at every level, the root included, so an
            // object without a Serialize attribute or ISolution writes nothing unless saveAllNames
            // is set.
            if (!state.saveAllNames && sa == null && !type.HasInterface(typeof(ISolution)))
                return;
            state.html.Append("<table border=\"1\">");
            if (name != null)
                state.html.Append("<tr><td bgcolor=\"#66FF33\"><font size=\"2\" face=\"Verdana\">" + name + (sa != null ? "(" + sa.name + ")" : string.Empty) + "</font></td></tr>");

            // Value-type and string members with non-null values become name and value rows, the
            // value written through ToString.
            foreach (MemberInfo fi in type.EnumFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy)) {
                Type ft = fi.FieldType();
                try {
                    if ((ft.IsClass && ft != typeof(string)) || fi.GetValue(value) == null)
                        continue;
                } catch {
                    continue;
                }
                string fieldName = fi.Name(null, true);
                if (fieldName == null)
                    continue;
                object o = fi.GetValue(value);
                if (o == null)
                    o = Defs.NullText;
                state.html.Append("<tr><td><font size=\"2\" face=\"Verdana\">" + fieldName + "</font></td><td><font size=\"2\" face=\"Verdana\">" + o.ToString() + "</font></td></tr>");
            }
            // Class members, null ones included, get a row with their name. Lists add a nested
            // table with one row per item, and other objects add the nested table written by the
            // recursive call, which writes nothing for null.
            foreach (MemberInfo fi in type.EnumFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy)) {
                Type ft = fi.FieldType();
                if (!ft.IsClass || ft == typeof(string))
                    continue;
                string fieldName = fi.Name(null, true);
                if (fieldName == null)
                    continue;
                state.html.Append("<tr><td> &nbsp;&nbsp; </td><td><font size=\"2\" face=\"Verdana\">" + fieldName + "</font></td></tr>");
                object o = fi.GetValue(value);
                IList il = o as IList;
                if (il != null) {
                    state.html.Append("<table border=\"1\">");
                    int ki = 0;
                    foreach (object item in il) {
                        state.html.Append("<tr><td><font size=\"2\" face=\"Verdana\">[" + (ki++).ToString() + "]</font></td><td>");
                        AppendHtmlView(null, item, ref state);
                        state.html.Append("</td></tr>");
                    }
                    state.html.Append("</table>");
                } else
                    AppendHtmlView(null, o, ref state);
            }
            state.html.Append("</table>");
            state.visited.Add(value);
        }
    }
}
