// Stand-in for the Unity engine, written for this project: Instantiate's copy of a hierarchy the way
// Unity's serializer does it (new components so field initialisers run, then the serialized fields
// copied deeply, references into the copied hierarchy pointed at the copy), and the filling of
// null serialized fields that Unity does when it loads a scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        private static readonly object Skip = new object();

        internal static Object Instantiate(Object original, Transform parent, bool placed, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                return ScriptableObject.Wake(copy);
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Any other kind of Object, such as a material, throws here, unlike Unity, whose
            // Instantiate also copies those.
            if (source == null) throw new ArgumentException("Instantiate of " + original.GetType().Name + " is not supported");

            var map = new Dictionary<Object, Object>();
            GameObject clone = CopyHierarchy(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            Transform t = clone.transform;
            if (parent != null) t.SetParent(parent, false);
            if (placed)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            Engine.Activate(clone);
            return original is GameObject ? clone : map[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform.GetType());
            go.activeSelfFlag = source.activeSelfFlag;
            go.tagInternal = source.tagInternal;
            go.layer = source.layer;
            map[source] = go;
            Transform st = source.transform, dt = go.transform;
            map[st] = dt;
            dt.localPos = st.localPos;
            dt.localRot = st.localRot;
            dt.localScl = st.localScl;
            if (st is RectTransform sr && dt is RectTransform dr)
            {
                dr.sizeDeltaValue = sr.sizeDeltaValue;
                dr.pivotValue = sr.pivotValue;
            }
            foreach (Component c in source.components)
            {
                if (c is Transform || c.isDestroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(go);
                go.components.Add(copy);
                if (c is Behaviour b) ((Behaviour)copy).enabledFlag = b.enabledFlag;
                map[c] = copy;
            }
            foreach (Transform child in st.children)
            {
                if (child.gameObject.isDestroyed) continue;
                GameObject childCopy = CopyHierarchy(child.gameObject, map);
                childCopy.transform.parentTransform = dt;
                dt.children.Add(childCopy.transform);
            }
            return go;
        }

        private static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly;

        private static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (FieldInfo f in t.GetFields(All))
                {
                    if (f.IsStatic || f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!engine && !IsSerializableType(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            cached = list.ToArray();
            fieldCache[type] = cached;
            return cached;
        }

        private static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (IsEngineType(t)) return !t.IsInterface;
            // An array or list whose element is itself an array or list passes this test, unlike
            // in Unity, which does not serialize such nested collections.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsInterface || t.IsAbstract || t.IsGenericType) return false;
            return t.IsSerializable || t.GetCustomAttribute<SerializableAttribute>() != null;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                object value = CopyValue(f.GetValue(from), f.FieldType, map);
                if (value != Skip) f.SetValue(to, value);
            }
        }

        /// <summary>
        /// Serializable classes are copied by recursion with no depth limit, unlike Unity, which
        /// stops serializing nested classes at a fixed depth.
        /// </summary>
        private static object CopyValue(object value, Type declared, Dictionary<Object, Object> map)
        {
            if (value == null) return EmptyValue(declared);
            Type type = value.GetType();
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (type.IsPrimitive || type.IsEnum || value is string) return value;
            if (value is UnityEventBase ev) return ev.CloneFor(map);
            if (value is Array array)
            {
                Type element = type.GetElementType();
                Array copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object v = CopyValue(array.GetValue(i), element, map);
                    copy.SetValue(v == Skip ? null : v, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object v = CopyValue(item, element, map);
                    copy.Add(v == Skip ? null : v);
                }
                return copy;
            }
            if (IsEngineType(type)) return value;
            if (!IsSerializableType(type)) return Skip;
            object clone = New(type);
            CopyFields(value, clone, map);
            return clone;
        }

        /// <summary>What Unity's deserializer leaves in a serialized field that held nothing.</summary>
        private static object EmptyValue(Type declared)
        {
            if (declared == typeof(string)) return "";
            if (declared.IsArray) return Array.CreateInstance(declared.GetElementType(), 0);
            if (declared.IsGenericType && declared.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(declared);
            if (typeof(UnityEventBase).IsAssignableFrom(declared) && !declared.IsAbstract) return Activator.CreateInstance(declared, true);
            if (typeof(Object).IsAssignableFrom(declared) || IsEngineType(declared)) return null;
            if (!declared.IsValueType && !declared.IsAbstract && IsSerializableType(declared)) return New(declared);
            return null;
        }

        /// <summary>A new instance with its field initialisers, or a blank one when the class has no parameterless constructor.</summary>
        private static object New(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        /// <summary>Fills the null serialized fields of a script loaded with a scene, as Unity's loader does.</summary>
        internal static void Normalize(object target)
        {
            if (target == null || IsEngineType(target.GetType())) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.FieldType.IsValueType) continue;
                object value = f.GetValue(target);
                if (value == null)
                {
                    object empty = EmptyValue(f.FieldType);
                    if (empty != null) f.SetValue(target, empty);
                }
                else if (!(value is Object) && !(value is string) && !(value is IList) && value.GetType().IsClass && !IsEngineType(value.GetType()))
                {
                    Normalize(value);
                }
                else if (value is IList list && !(value is Array a && a.GetType().GetElementType().IsValueType))
                {
                    foreach (object item in list)
                        if (item != null && !(item is Object) && !(item is string) && item.GetType().IsClass && !IsEngineType(item.GetType())) Normalize(item);
                }
            }
        }
    }
}
