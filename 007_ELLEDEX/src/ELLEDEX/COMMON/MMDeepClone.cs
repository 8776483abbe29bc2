using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ELLEDEX.COMMON
{
    /// <summary>
    /// Copies an object graph field by field: classes and structs are copied, strings, pointers and
    /// delegates (native handles and callbacks) are shared. An object met twice is copied once.
    /// </summary>
    public static class MMDeepClone
    {
        /// <summary>
        /// MemberwiseClone is protected, so it is reached through reflection. It copies every field
        /// shallowly, and the references are then replaced below.
        /// </summary>
        static readonly MethodInfo _memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public static T DeepCopy<T>(T source)
        {
            // Identity comparison, so objects that override Equals are never merged into one copy.
            return (T)Copy(source, new Dictionary<object, object>(new ReferenceComparer()));
        }

        static object Copy(object source, Dictionary<object, object> copied)
        {
            if (source == null)
                return null;
            Type type = source.GetType();
            // Type objects are shared as well.
            if (type.IsPrimitive || type.IsEnum || source is string || source is IntPtr || source is UIntPtr || source is Delegate || source is Type)
                return source;
            // Structs are not remembered, so a boxed struct referenced twice becomes two copies.
            if (!type.IsValueType && copied.TryGetValue(source, out object done))
                return done;
            object copy = _memberwiseClone.Invoke(source, null);
            // Registered before its fields are visited, so a cycle back to source ends at this
            // copy instead of recursing forever.
            if (!type.IsValueType)
                copied[source] = copy;
            // DeclaredOnly misses base-class private fields, so each base type is walked in turn.
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Primitive fields already hold their values from MemberwiseClone.
                    if (!field.FieldType.IsPrimitive)
                        field.SetValue(copy, Copy(field.GetValue(source), copied));
                }
            }
            return copy;
        }

        class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
            public int GetHashCode(object obj) { return RuntimeHelpers.GetHashCode(obj); }
        }
    }
}
