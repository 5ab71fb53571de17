// Stand-in for the Unity engine's serialization: copying serialized fields on Instantiate, and building
// objects from the JSON definitions that stand for prefab files, filling unset references as a scene would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int min, int max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

    public static class Serialization
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        /// The fields that Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized].
        public static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] found)) return found;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Flags))
                    if (!f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && !f.Name.Contains("<")
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType))
                        list.Add(f);
            return fieldCache[type] = list.ToArray();
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || t.IsGenericType || t == typeof(object)) return false;
            // Any struct passes here even without [Serializable]. Unity serializes a custom struct
            // only when it carries that attribute.
            return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
        }

        // ---- Instantiate ----
        internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var pairs = new List<(Component, Component)>();
            Scene.buildingAssets++;
            GameObject clone;
            try { clone = CloneNode(source, null, map, pairs); }
            finally { Scene.buildingAssets--; }
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            return clone;
        }

        static GameObject CloneNode(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name) { layer = source.layer, tag = source.tag, isStatic = source.isStatic };
            if (!source.activeSelf) go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            map[source] = go;
            foreach (Component c in source.components)
            {
                if (c.destroyed) continue;
                Component copy = c is Transform ? go.transform : (Component)Activator.CreateInstance(c.GetType(), true);
                if (!(c is Transform)) go.Attach(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source.transform.children)
                CloneNode(child.gameObject, go.transform, map, pairs);
            return go;
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map, depth));
        }

        static object CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth)
        {
            // A null field stays null in the copy. Unity's serializer has no null for custom
            // serializable classes and gives the clone a default-constructed instance instead.
            if (value == null) return null;
            if (value is Object o) return map != null && map.TryGetValue(o, out Object m) ? m : o;
            if (value is Array a)
            {
                Type et = type.IsArray ? type.GetElementType() : a.GetType().GetElementType();
                Array copy = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), et, map, depth), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                Type et = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object e in list) copy.Add(CopyValue(e, et, map, depth));
                return copy;
            }
            Type vt = value.GetType();
            // Past depth 7 a nested class instance is not copied, so the clone shares the source's
            // object. Unity copies nested data only down to its own limit of ten levels.
            if (vt.IsPrimitive || vt.IsEnum || value is string || vt.IsValueType || depth > 7) return value;
            object inst = Activator.CreateInstance(vt, true);
            CopyFields(value, inst, map, depth + 1);
            return inst;
        }

        // ---- definitions ----
        /// Finds a component or serializable type by its simple name in the loaded assemblies.
        public static Type FindType(string name)
        {
            if (typeCache.TryGetValue(name, out Type t)) return t;
            t = AppDomain.CurrentDomain.GetAssemblies()
                .OrderBy(asm => asm == typeof(Object).Assembly ? 1 : 0)
                .SelectMany(asm => { try { return asm.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                .FirstOrDefault(x => x.FullName == name || (x.Name == name && !x.IsNested) || x.FullName.Replace('+', '.') == name);
            if (t == null) throw new ArgumentException("Unknown type in definition: " + name);
            return typeCache[name] = t;
        }

        /// Builds an object tree, as a prefab asset, from a JSON definition:
        /// { "name", "active", "layer", "tag", "position", "rotation", "scale",
        ///   "components": { "TypeName": { "field": value } }, "children": [ ... ] };
        /// a child { "prefab": "Path" } is another definition file built in its place (its "name" and
        /// "active" may be given beside). A reference field takes a path below its definition's root
        /// ("" for the root, "/..." from the outermost root) or "res:Name" for another definition;
        /// a material, texture or sound field takes a name and gets a blank one.
        public static GameObject BuildDefinition(string json)
        {
            var docs = new List<JsonDocument>();
            try
            {
                var fieldsToSet = new List<(Component, JsonElement, GameObject)>();
                GameObject root = Scene.BuildAsset(() => BuildNode(Parse(json, docs), null, fieldsToSet, docs));
                var named = new HashSet<(Component, string)>();
                foreach (var (c, fields, defRoot) in fieldsToSet)
                    foreach (JsonProperty p in fields.EnumerateObject())
                    {
                        SetMember(c, p.Name, p.Value, defRoot, root);
                        named.Add((c, p.Name));
                    }
                Scene.BuildAsset(() => { FillSerializedFields(root, named); return root; });
                return root;
            }
            finally
            {
                foreach (JsonDocument d in docs) d.Dispose();
            }
        }

        static JsonElement Parse(string json, List<JsonDocument> docs)
        {
            JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            docs.Add(doc);
            return doc.RootElement;
        }

        static GameObject BuildNode(JsonElement e, Transform parent, List<(Component, JsonElement, GameObject)> fieldsToSet, List<JsonDocument> docs, GameObject defRoot = null)
        {
            if (e.TryGetProperty("prefab", out JsonElement include))
            {
                string file = System.IO.Path.Combine(Resources.root, include.GetString() + ".prefab");
                GameObject inner = BuildNode(Parse(System.IO.File.ReadAllText(file), docs), parent, fieldsToSet, docs);
                if (e.TryGetProperty("name", out JsonElement rename)) inner.name = rename.GetString();
                if (e.TryGetProperty("active", out JsonElement on)) inner.SetActive(on.GetBoolean());
                return inner;
            }
            var go = new GameObject(e.TryGetProperty("name", out JsonElement n) ? n.GetString() : "GameObject");
            defRoot = defRoot ?? go;
            if (parent != null) go.transform.SetParent(parent, false);
            if (e.TryGetProperty("active", out JsonElement act) && !act.GetBoolean()) go.SetActive(false);
            if (e.TryGetProperty("layer", out JsonElement layer)) go.layer = layer.ValueKind == JsonValueKind.String ? LayerMask.NameToLayer(layer.GetString()) : layer.GetInt32();
            if (e.TryGetProperty("tag", out JsonElement tag)) go.tag = tag.GetString();
            if (e.TryGetProperty("position", out JsonElement pos)) go.transform.localPosition = (Vector3)Convert(pos, typeof(Vector3), null, null);
            if (e.TryGetProperty("rotation", out JsonElement rot)) go.transform.localRotation = Quaternion.Euler((Vector3)Convert(rot, typeof(Vector3), null, null));
            if (e.TryGetProperty("scale", out JsonElement scale)) go.transform.localScale = (Vector3)Convert(scale, typeof(Vector3), null, null);
            if (e.TryGetProperty("components", out JsonElement comps))
                foreach (JsonProperty p in comps.EnumerateObject())
                {
                    Type t = FindType(p.Name);
                    Component c = go.GetComponent(t) is Component existing && (t == typeof(Transform) || existing.GetType() == t) ? existing : go.AddComponent(t);
                    if (p.Value.ValueKind == JsonValueKind.Object) fieldsToSet.Add((c, p.Value, defRoot));
                }
            if (e.TryGetProperty("children", out JsonElement children))
                foreach (JsonElement child in children.EnumerateArray())
                    BuildNode(child, go.transform, fieldsToSet, docs, defRoot);
            return go;
        }

        static void SetMember(object target, string name, JsonElement value, GameObject root, GameObject top)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Flags);
                if (f != null) { f.SetValue(target, Convert(value, f.FieldType, root, top)); return; }
                PropertyInfo p = t.GetProperty(name, Flags);
                if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType, root, top)); return; }
            }
            throw new ArgumentException("No field " + name + " on " + target.GetType().Name);
        }

        static object Convert(JsonElement v, Type type, GameObject root, GameObject top)
        {
            if (v.ValueKind == JsonValueKind.Null) return null;
            if (typeof(Object).IsAssignableFrom(type)) return Reference(v.GetString(), type, root, top);
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (type == typeof(bool)) return v.GetBoolean();
            if (type.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString()) : Enum.ToObject(type, v.GetInt32());
            if (type.IsPrimitive) return System.Convert.ChangeType(v.GetDouble(), type, System.Globalization.CultureInfo.InvariantCulture);
            if (v.ValueKind == JsonValueKind.Array && type.IsValueType)
            {
                float[] n = v.EnumerateArray().Select(x => x.GetSingle()).ToArray();
                float At(int i, float d) { return i < n.Length ? n[i] : d; }
                if (type == typeof(Vector2)) return new Vector2(At(0, 0), At(1, 0));
                if (type == typeof(Vector3)) return new Vector3(At(0, 0), At(1, 0), At(2, 0));
                if (type == typeof(Vector4)) return new Vector4(At(0, 0), At(1, 0), At(2, 0), At(3, 0));
                if (type == typeof(Quaternion)) return Quaternion.Euler(At(0, 0), At(1, 0), At(2, 0));
                if (type == typeof(Color)) return new Color(At(0, 0), At(1, 0), At(2, 0), At(3, 1));
                if (type == typeof(Rect)) return new Rect(At(0, 0), At(1, 0), At(2, 0), At(3, 0));
            }
            if (type.IsArray)
            {
                Type et = type.GetElementType();
                JsonElement[] items = v.EnumerateArray().ToArray();
                Array a = Array.CreateInstance(et, items.Length);
                for (int i = 0; i < items.Length; i++) a.SetValue(Convert(items[i], et, root, top), i);
                return a;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in v.EnumerateArray()) list.Add(Convert(item, type.GetGenericArguments()[0], root, top));
                return list;
            }
            object inst = Activator.CreateInstance(type, true);
            foreach (JsonProperty p in v.EnumerateObject())
            {
                FieldInfo f = type.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f == null) throw new ArgumentException("No field " + p.Name + " on " + type.Name);
                f.SetValue(inst, Convert(p.Value, f.FieldType, root, top));
            }
            return inst;
        }

        static Object Reference(string path, Type type, GameObject root, GameObject top)
        {
            Object found;
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && !path.StartsWith("res:"))
                return Resources.Placeholder(type, path); // art: a blank asset of that name
            if (path.StartsWith("res:")) found = Resources.Load(path.Substring(4));
            else
            {
                if (path.StartsWith("/")) { root = top; path = path.Substring(1); }
                Transform t = path == "" ? root.transform : root.transform.Find(path);
                found = t != null ? t.gameObject : null;
            }
            if (found == null) throw new ArgumentException("Definition reference not found: " + path);
            if (type.IsInstanceOfType(found)) return found;
            GameObject go = (GameObject)found;
            if (type == typeof(Transform)) return go.transform;
            Component c = go.GetComponent(type);
            if (c == null) throw new ArgumentException("Definition reference " + path + " has no " + type.Name);
            return c;
        }

        /// Gives each serialized reference field that was left unset a blank child holding that
        /// component, the way the scene would have held one. Arrays stay as they are; the
        /// stand-ins' own fields are left as their code sets them.
        public static void FillSerializedFields(GameObject root, HashSet<(Component, string)> named = null)
        {
            foreach (GameObject g in root.Tree(true).ToArray())
                foreach (Component c in g.components.ToArray())
                    Fill(c, named, new HashSet<Type>(), 0);
        }

        static void Fill(Component c, HashSet<(Component, string)> named, HashSet<Type> path, int depth)
        {
            if (depth > 3 || !path.Add(c.GetType())) return;
            foreach (FieldInfo f in SerializedFields(c.GetType()))
            {
                Type ft = f.FieldType;
                if (!typeof(Component).IsAssignableFrom(ft) && ft != typeof(GameObject)) continue;
                if (f.DeclaringType.Assembly == typeof(Object).Assembly) continue; // only the game's own fields
                if (ft.IsAbstract || path.Contains(ft) || (named != null && named.Contains((c, f.Name)))) continue;
                if (f.GetValue(c) is Object current && current != null) continue;
                // Unity leaves an unassigned reference field null. Here the field gets a new child
                // GameObject named after it, and for a component type that child also gets a fresh
                // component of that type.
                var child = new GameObject(f.Name);
                child.transform.SetParent(c.transform, false);
                if (ft == typeof(GameObject)) { f.SetValue(c, child); continue; }
                if (ft == typeof(Transform)) { f.SetValue(c, child.transform); continue; }
                Component added = child.AddComponent(ft);
                f.SetValue(c, added);
                Fill(added, null, new HashSet<Type>(path), depth + 1);
            }
        }
    }
}
