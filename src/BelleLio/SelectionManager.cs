/*
 * Builds a table of a type's readable fields and properties, keyed by their serialized name, once
 * per type and option set, and caches it for later calls. Get walks from the type up through its
 * base classes, sorts each class's members by their SerializeAttribute order, drops properties
 * that cannot be read plainly, and takes each name either from the attribute or from the member.
 * For each kept member it records whether its type is wrapped in Nullable and what
 * Serializer.IsAttribute reports for the unwrapped type. The static cache and stop-type set are
 * shared by all callers and only changed under syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel;


namespace BelleLio
{
    class SelectionManager
    {
        /// <summary>
        /// One selected member: the reflection member, its SerializeAttribute if present, the
        /// Nullable flag, and the IsAttribute result for the unwrapped type.
        /// </summary>
        internal class MemberEntry
        {
            internal System.Reflection.MemberInfo member;
            internal TeltaZo.SerializeAttribute attribute;
            internal bool isAttribute;
            internal bool isNullable;
        }

        internal System.Type type;
        /// <summary>
        /// Filled only inside Get, before the instance is placed in the cache.
        /// </summary>
        internal Dictionary<string, MemberEntry> members = new Dictionary<string, MemberEntry>();

        /// <summary>
        /// Each distinct combination of type, serializedOnly and exactName gets its own entry, so
        /// one type can be cached up to four ways.
        /// </summary>
        static readonly Dictionary<CacheKey, SelectionManager> cache = new Dictionary<CacheKey, SelectionManager>();
        static HashSet<Type> stopTypes = null;
        static readonly object syncRoot = new object();
        internal static SelectionManager Get(System.Type type, bool serializedOnly = true, bool exactName = false)
        {
            var key = new CacheKey
            {
                type = type,
                serializedOnly = serializedOnly,
                exactName = exactName
            };
            // The first lookup also takes syncRoot, so no read meets a write; on a miss it is
            // repeated under syncRoot, so threads racing on the same key build the table only once.
            SelectionManager result;
            lock (syncRoot)
                result = TeltaZo.ReflectUti.GetOrDefault(SelectionManager.cache, key, null);
            if (result != null)
            {
                return result;
            }
            lock (syncRoot)
            {
                result = TeltaZo.ReflectUti.GetOrDefault(SelectionManager.cache, key, null);
                if (result != null)
                {
                    return result;
                }
                // Created lazily on the first build; the walk stops at these types, so their
                // members and their bases' members are never listed.
                if (stopTypes == null)
                {
                    stopTypes = new HashSet<Type> 
                    { 
                        typeof(System.MarshalByRefObject), 
                        typeof(System.ComponentModel.Component) 
                    };
                }
                result = new SelectionManager();

                HashSet<string> usedNames = new HashSet<string>();
                // The derived class is walked first and then each base type, so for a repeated
                // serialized name the most derived member is met first.
                for (System.Type current = type; current != null &&
                    current != typeof(MarshalByRefObject) && !stopTypes.Contains(current);
                    current = current.BaseType)
                {
                    // Members with a SerializeAttribute sort by its order and others by 0; OrderBy
                    // is stable, so orders 2, none, 1 come out as none, 1, 2, and ties keep
                    // enumeration order. Sorting is per class, not across the hierarchy.
                    foreach (MemberInfo member in TeltaZo.ReflectUti.EnumFields(current, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy, false).OrderBy(m => TeltaZo.ReflectUti.HasAttribute<TeltaZo.SerializeAttribute>(m) ? TeltaZo.ReflectUti.Attribute<TeltaZo.SerializeAttribute>(m).order : 0))
                    {
                        PropertyInfo property = member as PropertyInfo;
                        // Skips write-only properties and indexers, whose getter takes parameters,
                        // since no plain value can be read from them.
                        if (property != null && (property.GetGetMethod(true) == null || property.GetGetMethod(true).GetParameters().Length != 0))
                        {
                            continue;
                        }
                        string name;
                        TeltaZo.SerializeAttribute attribute = null;
                        if (serializedOnly)
                        {
                            TeltaZo.SerializeAttribute found = TeltaZo.ReflectUti.Attribute<TeltaZo.SerializeAttribute>(member);
                            // A nameless attribute (a fresh instance per lookup) takes the member's name.
                            if (found != null && found.name == null)
                            {
                                found.name = member.Name;
                            }
                            // Only attributed members count in this mode, and a name already taken
                            // by an earlier member of this class or a more derived one is skipped,
                            // so the first one wins.
                            if (found == null || usedNames.Contains(found.name))
                            {
                                continue;
                            }
                            name = found.name;
                            attribute = found;
                        }
                        else
                        {
                            // Takes the name from ReflectUti.Name, passing !exactName, and drops
                            // members that yield no name; any SerializeAttribute is still kept.
                            name = TeltaZo.ReflectUti.Name(member, null, !exactName, false);
                            if (TeltaZo.StringUti.IsNull(name))
                            {
                                continue;
                            }
                            attribute = TeltaZo.ReflectUti.Attribute<TeltaZo.SerializeAttribute>(member);
                        }
                        // Only the serializedOnly branch checks usedNames, so in the other mode a
                        // later member with the same name replaces the earlier entry at the
                        // assignment below.
                        usedNames.Add(name);
                        var entry = new MemberEntry { member = member, attribute = attribute };
                        Type fieldType = TeltaZo.ReflectUti.FieldType(member);
                        // For example, int? sets isNullable and passes int to
                        // Serializer.IsAttribute; reference types and plain value types are passed
                        // unchanged.
                        if (fieldType.IsValueType)
                        {
                            Type underlying = Nullable.GetUnderlyingType(fieldType);
                            if (underlying != null)
                            {
                                entry.isNullable = true;
                                fieldType = underlying;
                            }
                        }
                        entry.isAttribute = TeltaZo.Serializer.IsAttribute(fieldType);
                        result.members[name] = entry;
                    }
                }
                // Stored only after every member has been added, so a cached instance is never
                // filled further.
                SelectionManager.cache[key] = result;
            }
            return result;
        }

        /// <summary>
        /// The struct's default equality compares all three fields, so each differing option gets a
        /// separate cache entry.
        /// </summary>
        struct CacheKey
        {
            internal System.Type type;
            internal bool serializedOnly;
            internal bool exactName;
        }
    }
}
