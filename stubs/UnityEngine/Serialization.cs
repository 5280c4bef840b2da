// Stand-in for Unity's serializer, as far as the scripts rely on it: serialized fields that are
// null start empty, and Instantiate copies serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] Fields(Type type)
        {
            if (cache.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var found = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && CanSerialize(f.FieldType))
                        found.Add(f);
                }
            }
            return cache[type] = found.ToArray();
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        static bool CanSerialize(Type t)
        {
            if (t.IsArray) return CanSerialize(t.GetElementType());
            if (IsList(t)) return CanSerialize(t.GetGenericArguments()[0]);
            if (typeof(Object).IsAssignableFrom(t)) return true;
            return t.IsSerializable && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t);
        }

        static bool IsSerializableClass(Type t) { return t.IsClass && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !t.IsArray && !IsList(t); }

        /// <summary>
        /// Only the target's own fields are filled: an instance made here keeps its own null
        /// fields, whereas Unity also fills the nested serializable classes inside it.
        /// </summary>
        public static void FillEmpty(object target)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (IsList(t) || IsSerializableClass(t)) f.SetValue(target, Activator.CreateInstance(t, true));
            }
        }

        public static void Copy(object source, object target, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Fields(source.GetType()))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), map));
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (value is Object o) return map.TryGetValue(o, out object copy) ? copy : o;
            if (value is Array array)
            {
                Array result = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) result.SetValue(CopyValue(array.GetValue(i), map), i);
                return result;
            }
            if (value is IList list)
            {
                var result = (IList)Activator.CreateInstance(value.GetType(), list.Count);
                foreach (object item in list) result.Add(CopyValue(item, map));
                return result;
            }
            // This builds the value's runtime type, so a derived instance keeps its derived fields
            // in the copy. Unity serializes a plain class field as its declared type (without
            // SerializeReference) and would drop the derived part.
            object instance = Activator.CreateInstance(value.GetType(), true);
            Copy(value, instance, map);
            return instance;
        }
    }
}
