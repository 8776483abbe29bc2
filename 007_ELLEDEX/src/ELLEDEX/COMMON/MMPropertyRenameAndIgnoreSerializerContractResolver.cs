/*
 * Drops JSON members registered per declaring type: IgnoreProperty fills a type-to-names map, and
 * the CreateProperty override checks it for each member while Newtonsoft builds a contract, so
 * registrations should come before a type is first serialized.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ELLEDEX.COMMON
{
    /// <summary>
    /// A JSON contract resolver that leaves out the members named per type (pointers and callbacks
    /// that mean nothing in a saved file).
    /// </summary>
    public class MMPropertyRenameAndIgnoreSerializerContractResolver : DefaultContractResolver
    {
        readonly Dictionary<Type, HashSet<string>> _ignores = new Dictionary<Type, HashSet<string>>();

        /// <summary>
        /// Repeated calls for a type merge into one set; duplicate names are absorbed.
        /// </summary>
        public void IgnoreProperty(Type type, params string[] jsonPropertyNames)
        {
            if (!_ignores.ContainsKey(type))
                _ignores[type] = new HashSet<string>();
            foreach (string prop in jsonPropertyNames)
                _ignores[type].Add(prop);
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            // Matches the JSON name, after any rename, against the type that declares the member,
            // so a name registered for a derived type misses members it inherits.
            if (_ignores.TryGetValue(property.DeclaringType, out HashSet<string> names) && names.Contains(property.PropertyName))
            {
                property.ShouldSerialize = i => false;
                property.Ignored = true;
            }
            return property;
        }
    }
}
