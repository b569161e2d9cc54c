// Plain stand-in for Unity serialization (UnityEngine): field defaults, Instantiate copies, JSON assets, Resources, JsonUtility, Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serialization
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<Type, FieldInfo[]> saved = new Dictionary<Type, FieldInfo[]>(), state = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, Dictionary<string, FieldInfo>> named = new Dictionary<Type, Dictionary<string, FieldInfo>>();
        static readonly Type[] stops = { typeof(object), typeof(ValueType), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject) };
        static readonly object Keep = new object();

        // Serialized fields: public or [SerializeField]. Stand-in internals: other stub fields holding values or Object refs.
        static FieldInfo[] Saved(Type t) => Fields(t, saved, f => f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        static FieldInfo[] State(Type t) => Fields(t, state, f => !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)
            && f.DeclaringType.Assembly == typeof(Object).Assembly
            && (f.FieldType.IsValueType || f.FieldType == typeof(string) || typeof(Object).IsAssignableFrom(f.FieldType)));

        static FieldInfo[] Fields(Type t, Dictionary<Type, FieldInfo[]> cache, Func<FieldInfo, bool> keep)
        {
            if (cache.TryGetValue(t, out FieldInfo[] fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type b = t; b != null && Array.IndexOf(stops, b) < 0; b = b.BaseType)
                foreach (FieldInfo f in b.GetFields(All | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType) && keep(f)) list.Add(f);
            return cache[t] = list.ToArray();
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool IsPlain(Type t) => t.IsClass && !t.IsArray && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
            && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && t != typeof(string)
            && t.Namespace?.StartsWith("System") != true && t.GetConstructor(All, null, Type.EmptyTypes, null) != null;

        static object Empty(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t == typeof(AnimationCurve)) return new AnimationCurve();
            return IsList(t) || IsPlain(t) ? Activator.CreateInstance(t, true) : null;
        }

        internal static void FillDefaults(object target, int depth = 0)
        {
            foreach (FieldInfo f in Saved(target.GetType()))
            {
                object v = f.GetValue(target);
                if (v == null && (v = Empty(f.FieldType)) != null) f.SetValue(target, v);
                // Descends into nested plain classes only below depth 7, so at most eight levels
                // are filled, where Unity's serializer allows ten.
                if (v != null && depth < 7 && IsPlain(v.GetType())) FillDefaults(v, depth + 1);
            }
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in Saved(from.GetType()))
            {
                // UnityEvent fields are skipped, so a copy keeps the listeners its own constructor
                // made, while Unity's Instantiate copies persistent listeners.
                if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
                object v = Copy(f.GetValue(from), map, depth);
                if (v != Keep) f.SetValue(to, v);
            }
            foreach (FieldInfo f in State(from.GetType()))
            {
                object v = f.GetValue(from);
                f.SetValue(to, v is Object o && map.TryGetValue(o, out Object m) ? m : v);
            }
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            Type t = v?.GetType();
            if (v == null || v is string || t.IsPrimitive || t.IsEnum || depth > 7) return v;
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            if (v is AnimationCurve c) return new AnimationCurve(c.keys) { preWrapMode = c.preWrapMode, postWrapMode = c.postWrapMode };
            if (v is Array a)
            {
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    n.SetValue(Element(a.GetValue(i), map, depth), i);
                return n;
            }
            if (IsList(t))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v)
                    n.Add(Element(e, map, depth));
                return n;
            }
            // Other reference types return Keep, so the copy keeps whatever its own constructor
            // put in that field.
            if (!t.IsValueType && !IsPlain(t)) return Keep;
            object copy = t.IsValueType ? v : Activator.CreateInstance(t, true);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }

        static object Element(object e, Dictionary<Object, Object> map, int depth)
        {
            object c = Copy(e, map, depth + 1);
            return c == Keep ? e : c;
        }

        internal static void Overwrite(object target, JsonElement json)
        {
            Type t = target.GetType();
            if (!named.TryGetValue(t, out Dictionary<string, FieldInfo> fields))
            {
                named[t] = fields = new Dictionary<string, FieldInfo>();
                foreach (FieldInfo f in Saved(t))
                    fields.TryAdd(f.Name, f);
            }
            foreach (JsonProperty p in json.EnumerateObject())
                if (p.Name != "class" && fields.TryGetValue(p.Name, out FieldInfo f)) f.SetValue(target, Read(p.Value, f.FieldType, f.GetValue(target)));
        }

        static object Read(JsonElement e, Type t, object current)
        {
            JsonValueKind kind = e.ValueKind;
            if (kind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return kind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            // A number is read as a bool by comparing it with zero, so 2 gives true.
            if (t == typeof(bool)) return kind == JsonValueKind.Number ? e.GetDouble() != 0 : e.GetBoolean();
            if (t.IsEnum) return kind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
            if (t.IsPrimitive) return Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
            if (kind == JsonValueKind.Number)
            {
                MethodInfo op = t.GetMethod("op_Implicit", new[] { typeof(int) });
                // A number for a struct goes through the struct's implicit int conversion after
                // truncation, so 3.9 gives 3. With no such conversion, the field keeps its value.
                return op != null && op.ReturnType == t ? op.Invoke(null, new object[] { (int)e.GetDouble() }) : current;
            }
            if (t == typeof(AnimationCurve)) return new AnimationCurve((Keyframe[])Read(e.GetProperty("keys"), typeof(Keyframe[]), null));
            if (t.IsArray || IsList(t))
            {
                Type item = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                IList list = t.IsArray ? Array.CreateInstance(item, e.GetArrayLength()) : (IList)Activator.CreateInstance(t);
                int i = 0;
                foreach (JsonElement x in e.EnumerateArray())
                {
                    if (t.IsArray) list[i++] = Read(x, item, null);
                    else list.Add(Read(x, item, null));
                }
                return list;
            }
            // A ScriptableObject field is built from the nested object, as the type its "class"
            // property names. Other Object fields keep their current value.
            if (typeof(ScriptableObject).IsAssignableFrom(t))
                current = ScriptableObject.CreateInstance(e.TryGetProperty("class", out JsonElement c) ? EngineHost.FindType(c.GetString()) : t);
            else if (typeof(Object).IsAssignableFrom(t))
                return current;
            current ??= Activator.CreateInstance(t, true);
            Overwrite(current, e);
            return current;
        }
    }

    public static partial class EngineHost
    {
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
        static readonly JsonDocumentOptions jsonOptions = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

        public static T LoadAsset<T>(string file) where T : ScriptableObject =>
            (T)ReadAsset(Path.Combine(AppContext.BaseDirectory, file));

        internal static ScriptableObject ReadAsset(string path)
        {
            using JsonDocument doc = Parse(File.ReadAllText(path));
            ScriptableObject so = ScriptableObject.CreateInstance(FindType(doc.RootElement.GetProperty("class").GetString()));
            // The name stops at the first dot, so "Level.1.json" becomes "Level", where Unity
            // names an asset by its whole file name without the extension.
            so.name = Path.GetFileName(path).Split('.')[0];
            Serialization.Overwrite(so, doc.RootElement);
            return so;
        }

        internal static Type FindType(string name)
        {
            if (!typeCache.TryGetValue(name, out Type t))
            {
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                    t ??= a.GetType(name);
                typeCache[name] = t ?? throw new InvalidOperationException("Unknown asset class " + name);
            }
            return t;
        }

        internal static JsonDocument Parse(string json) => JsonDocument.Parse(json, jsonOptions);
    }

    public static class JsonUtility
    {
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using JsonDocument doc = EngineHost.Parse(json);
            Serialization.Overwrite(objectToOverwrite, doc.RootElement);
        }
    }

    public static class Resources
    {
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            var found = new List<T>();
            if (!Directory.Exists(dir)) return found.ToArray();
            string[] files = Directory.GetFiles(dir, "*.json");
            Array.Sort(files, StringComparer.Ordinal);
            // Each call parses the files again and returns new objects, while Unity hands back the
            // assets it has already loaded.
            foreach (string file in files)
                if (EngineHost.ReadAsset(file) is T t) found.Add(t);
            return found.ToArray();
        }
    }

    public static class Debug
    {

        public static void LogWarning(object message) => Console.Error.WriteLine("[Warning] " + message);

        public static void LogError(object message) => Console.Error.WriteLine("[Error] " + message);
    }
}
