// Stand-in for the Android host: the resource table. Android compiles an app's resources and
// looks them up by id; here the ids come from the Resource designer classes of the app's
// assemblies (found by reflection: a class named Resource with nested kinds such as Layout, Id,
// String), and the resource files are the XML files each app assembly embeds under the logical
// name "Resources/<kind>/<name>.xml" (its csproj embeds Resources/**/*.xml, and the app its
// Properties/AndroidManifest.xml as "AndroidManifest.xml").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.StandIn
{
    public static class ResourceTable
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        private static readonly object Gate = new object();
        private static readonly Dictionary<string, Dictionary<string, int>> IdsByKind = new Dictionary<string, Dictionary<string, int>>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<int, (string Kind, string Name)> NamesById = new Dictionary<int, (string, string)>();
        private static readonly List<Assembly> AppAssemblies = new List<Assembly>();
        private static readonly HashSet<Assembly> Scanned = new HashSet<Assembly>();
        private static readonly Dictionary<string, XDocument> Documents = new Dictionary<string, XDocument>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, XElement> Values = new Dictionary<string, XElement>();
        private static int _nextGeneratedId = 0x7F200000;

        /// <summary>
        /// The kind and name of a resource id ("id", "loginButton"), or null when no designer has it.
        /// </summary>
        public static (string Kind, string Name)? Lookup(int id)
        {
            lock (Gate)
            {
                Scan();
                if (NamesById.TryGetValue(id, out var entry))
                    return entry;
                return null;
            }
        }

        /// <summary>
        /// The name of a view id, or null (views made in code often have no id).
        /// </summary>
        public static string IdName(int id)
        {
            var entry = Lookup(id);
            return entry != null && entry.Value.Kind == "id" ? entry.Value.Name : null;
        }

        /// <summary>
        /// The id of a named resource of a kind ("layout", "id", ...); ids that no designer has are
        /// made up once per name, so "@+id/x" always works.
        /// </summary>
        public static int GetId(string kind, string name)
        {
            lock (Gate)
            {
                Scan();
                if (!IdsByKind.TryGetValue(kind, out var ids))
                    IdsByKind[kind] = ids = new Dictionary<string, int>();
                if (ids.TryGetValue(name, out var id))
                    return id;
                if (kind != "id")
                    throw new InvalidOperationException($"No Resource designer has {kind}/{name}");
                id = _nextGeneratedId++;
                ids[name] = id;
                NamesById[id] = (kind, name);
                return id;
            }
        }

        /// <summary>
        /// The id of a reference such as "@+id/x", "@string/x" or "@android:id/home".
        /// </summary>
        public static int GetIdOfReference(string reference)
        {
            var text = reference.TrimStart('@', '+');
            if (text.StartsWith("android:id/", StringComparison.Ordinal) && text.EndsWith("/home", StringComparison.Ordinal))
                return Android.Resource.Id.Home;
            var slash = text.IndexOf('/');
            return GetId(text.Substring(0, slash), text.Substring(slash + 1));
        }

        /// <summary>
        /// The XML file Resources/{kind}/{name}.xml of an app assembly.
        /// </summary>
        public static XDocument LoadXml(int id, string kind)
        {
            var entry = Lookup(id);
            if (entry == null || !string.Equals(entry.Value.Kind, kind, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"Resource id 0x{id:X8} is not a {kind} of any Resource designer");
            return LoadXml($"Resources/{kind}/{entry.Value.Name}.xml")
                ?? throw new FileNotFoundException($"No app assembly embeds Resources/{kind}/{entry.Value.Name}.xml");
        }

        /// <summary>
        /// An embedded XML file of the app assemblies by logical name, or null.
        /// </summary>
        public static XDocument LoadXml(string logicalName)
        {
            lock (Gate)
            {
                Scan();
                if (Documents.TryGetValue(logicalName, out var document))
                    return document;
                foreach (var assembly in AppAssemblies)
                {
                    var resourceName = assembly.GetManifestResourceNames()
                        .FirstOrDefault(n => string.Equals(n, logicalName, StringComparison.OrdinalIgnoreCase));
                    if (resourceName == null)
                        continue;
                    using (var stream = assembly.GetManifestResourceStream(resourceName))
                        document = XDocument.Load(stream);
                    Documents[logicalName] = document;
                    return document;
                }
                return null;
            }
        }

        /// <summary>
        /// A value element (string, color, string-array, ...) of the values XML files by kind and
        /// name; references such as "@string/x" are followed by the callers.
        /// </summary>
        public static XElement GetValue(string kind, string name)
        {
            lock (Gate)
            {
                Scan();
                Values.TryGetValue(kind + "/" + name, out var element);
                return element;
            }
        }

        private static void Scan()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!Scanned.Add(assembly) || assembly.IsDynamic)
                    continue;
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                var designers = types.Where(t => t.Name == "Resource" && t.IsClass && !t.IsNested && t.Namespace != "Android").ToList();
                if (designers.Count == 0)
                    continue;
                AppAssemblies.Add(assembly);
                foreach (var designer in designers)
                {
                    foreach (var kindType in designer.GetNestedTypes())
                    {
                        var kind = kindType.Name.ToLowerInvariant();
                        if (!IdsByKind.TryGetValue(kind, out var ids))
                            IdsByKind[kind] = ids = new Dictionary<string, int>();
                        foreach (var field in kindType.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                        {
                            var value = (int)field.GetValue(null);
                            ids[field.Name] = value;
                            NamesById[value] = (kind, field.Name);
                        }
                    }
                }
                foreach (var resourceName in assembly.GetManifestResourceNames()
                    .Where(n => n.StartsWith("Resources/values", StringComparison.OrdinalIgnoreCase) && n.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)))
                {
                    using (var stream = assembly.GetManifestResourceStream(resourceName))
                    {
                        foreach (var element in XDocument.Load(stream).Root.Elements())
                        {
                            var kind = element.Name.LocalName == "item" ? (string)element.Attribute("type") : element.Name.LocalName;
                            if (kind == "string-array" || kind == "integer-array")
                                kind = "array";
                            Values[kind + "/" + (string)element.Attribute("name")] = element;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The id of a named resource of a kind, or 0 when no Resource designer has it (unlike
        /// GetId, no id is made up).
        /// </summary>
        public static int FindId(string kind, string name)
        {
            lock (Gate)
            {
                Scan();
                return IdsByKind.TryGetValue(kind, out var ids) && ids.TryGetValue(name, out var id) ? id : 0;
            }
        }
    }
}
