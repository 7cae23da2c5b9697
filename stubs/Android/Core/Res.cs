// Stand-in for the Android resource system: the app's generated Resource class (ids by reflection)
// and its resource files shipped next to the app (AppContext.BaseDirectory/Resources/..., and
// AndroidManifest.xml at the root).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Android.StandIn
{
    internal static class Res
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly object gate = new object();
        static Dictionary<string, Dictionary<string, int>> byName;   // kind ("id", "layout", ...) -> name -> value
        static Dictionary<string, Dictionary<int, string>> byValue;
        static Dictionary<string, string> strings, colors;
        static int nextId = 0x7f7f0000;
        static readonly Dictionary<string, int> freshIds = new Dictionary<string, int>();
        static readonly Dictionary<int, string> freshNames = new Dictionary<int, string>();

        internal static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        static void Load()
        {
            if (byName != null)
                return;
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => t.FullName != null && t.FullName.EndsWith(".AndroidApp.Resource"));
            var names = new Dictionary<string, Dictionary<string, int>>(StringComparer.OrdinalIgnoreCase);
            foreach (var nested in type?.GetNestedTypes() ?? Type.EmptyTypes)
            {
                var map = names[nested.Name] = new Dictionary<string, int>();
                foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    map[field.Name] = (int)field.GetValue(null);
            }
            names.TryAdd("Id", new Dictionary<string, int>());
            names["Id"]["home"] = Android.Resource.Id.Home;
            names["Id"]["text1"] = Text1;
            names["Id"]["content"] = Content;
            byValue = names.ToDictionary(k => k.Key, k => k.Value.GroupBy(p => p.Value).ToDictionary(g => g.Key, g => g.First().Key), StringComparer.OrdinalIgnoreCase);
            if (type != null)   // not found yet (e.g. the app's assembly is still to load): look again next time
                byName = names;
        }

        internal const int Text1 = 16908308, Content = 16908290;

        // The value of Resource.<kind>.<name>, or null.
        internal static int? Find(string kind, string name)
        {
            lock (gate)
            {
                Load();
                if (byName != null && byName.TryGetValue(kind, out var map) && map.TryGetValue(name, out var value))
                    return value;
                if (string.Equals(kind, "Id", StringComparison.OrdinalIgnoreCase))
                    return name == "home" ? Android.Resource.Id.Home : name == "text1" ? Text1 : name == "content" ? Content : freshIds.TryGetValue(name, out var fresh) ? fresh : null;
                return null;
            }
        }

        internal static string Name(string kind, int value)
        {
            lock (gate)
            {
                Load();
                if (byValue.TryGetValue(kind, out var map) && map.TryGetValue(value, out var name))
                    return name;
                return string.Equals(kind, "Id", StringComparison.OrdinalIgnoreCase) && freshNames.TryGetValue(value, out var fresh) ? fresh : null;
            }
        }

        // The id of a name written "@+id/x" in a layout (a fresh one if the Resource class lacks it).
        internal static int Id(string name)
        {
            var id = Find("Id", name);
            if (id != null)
                return id.Value;
            lock (gate)
            {
                if (!freshIds.TryGetValue(name, out var value))
                {
                    // Names the Resource class lacks get ids counting up from 0x7f7f0000 in order
                    // of first request, so the same name keeps its id for the process, where
                    // Android assigns every id at build time.
                    value = freshIds[name] = nextId++;
                    freshNames[value] = name;
                }
                return value;
            }
        }

        internal static string IdName(int id) => id == 0 || id == -1 ? null : Name("Id", id) ?? id.ToString();

        // A resource file of the given folder ("layout", "menu") for the given name, any name case.
        internal static string File(string folder, string name)
        {
            var dir = Path.Combine(Folder, folder);
            var path = Path.Combine(dir, name + ".xml");
            if (System.IO.File.Exists(path) || !Directory.Exists(dir))
                return path;
            return Directory.GetFiles(dir, "*.xml").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)) ?? path;
        }

        internal static XElement Xml(string folder, string kind, int id)
        {
            var name = Name(kind, id) ?? throw new InvalidOperationException($"No Resource.{kind} has the value {id}");
            var path = File(folder, name);
            if (!System.IO.File.Exists(path))
                throw new FileNotFoundException($"Resource file {folder}/{name}.xml is missing", path);
            return XElement.Load(path);
        }

        static void LoadValues()
        {
            if (strings != null)
                return;
            strings = new Dictionary<string, string>();
            colors = new Dictionary<string, string>();
            var dir = Path.Combine(Folder, "values");
            if (!Directory.Exists(dir))
                return;
            foreach (var file in Directory.GetFiles(dir, "*.xml"))
                foreach (var element in XElement.Load(file).Elements())
                {
                    var name = (string)element.Attribute("name");
                    if (name == null)
                        continue;
                    if (element.Name.LocalName == "string")
                        strings[name] = Unescape(element.Value);
                    else if (element.Name.LocalName == "color")
                        colors[name] = element.Value.Trim();
                }
        }

        static string Unescape(string text)
        {
            text = text.Trim();
            if (text.Length >= 2 && text[0] == '"' && text[^1] == '"')
                text = text[1..^1];
            var result = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    var c = text[++i];
                    result.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
                }
                else
                    result.Append(text[i]);
            }
            return result.ToString();
        }

        internal static string StringNamed(string name)
        {
            lock (gate)
            {
                LoadValues();
                return strings.TryGetValue(name, out var value) ? value : null;
            }
        }

        internal static string String(int id)
        {
            // Missing ids and names throw InvalidOperationException here, where Android throws
            // Resources.NotFoundException.
            var name = Name("String", id) ?? throw new InvalidOperationException($"String resource ID #0x{id:x}");
            return StringNamed(name) ?? throw new InvalidOperationException($"String resource {name} is not in values/strings.xml");
        }

        internal static int Color(int id)
        {
            var name = Name("Color", id);
            string value = null;
            lock (gate)
            {
                LoadValues();
                if (name != null)
                    colors.TryGetValue(name, out value);
            }
            // A missing colour or one not starting with # gives opaque black here, where Android
            // throws Resources.NotFoundException.
            if (value == null || !value.StartsWith("#"))
                return unchecked((int)0xFF000000);
            var hex = value[1..];
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            var argb = Convert.ToUInt32(hex, 16);
            if (hex.Length == 6)
                argb |= 0xFF000000;
            return unchecked((int)argb);
        }

        // A layout/menu attribute value: "@string/x" resolved, other references kept as written.
        internal static string Text(string value)
        {
            if (value != null && value.StartsWith("@string/"))
                return StringNamed(value["@string/".Length..]) ?? value;
            // Framework strings are not looked up: "@android:string/ok" gives the bare name ok.
            if (value != null && value.StartsWith("@android:string/"))
                return value["@android:string/".Length..];
            return value;
        }
    }

    internal static class AppManifest
    {
        static XElement root;

        static XElement Root => root ??= System.IO.File.Exists(PathOf) ? XElement.Load(PathOf) : new XElement("manifest");

        static string PathOf => Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");

        internal static string Package => (string)Root.Attribute("package") ?? "com.standin.app";

        internal static string VersionName => (string)Root.Attribute(Res.AndroidNs + "versionName") ?? "1.0";
    }
}
