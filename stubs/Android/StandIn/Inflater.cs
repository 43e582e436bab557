// The stand-in device's resources (no Android counterpart): ids ↔ names through the app's generated
// Resource class, values from Resources/values, views inflated from Resources/layout, menus from
// Resources/menu, drawables from Resources/drawable.
namespace AndroidStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.ExceptionServices;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using Android.Content;
    using Android.Content.Res;
    using Android.Graphics.Drawables;
    using Android.Util;
    using Android.Views;
    using Android.Widget;

    public static partial class Device
    {
        /// <summary>
        /// Reads ids and names from the app's generated Resource class, and reads values, layouts
        /// and menus as XML from the app folder, building views from loaded View types;
        /// configuration qualifiers, densities, styles and themes play no part.
        /// </summary>
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        internal static readonly XNamespace AppNs = "http://schemas.android.com/apk/res-auto";
        private static readonly Dictionary<string, int> AndroidIds = new Dictionary<string, int>
        {
            { "content", Android.Resource.Id.Content }, { "home", Android.Resource.Id.Home }, { "tabs", TabHost.TabsId }, { "tabcontent", 16908305 },
        };

        private static readonly Dictionary<string, XDocument> Files = new Dictionary<string, XDocument>();
        private static Dictionary<string, Dictionary<int, string>> names;
        private static Dictionary<string, Dictionary<string, int>> ids;
        private static Dictionary<string, XElement> values;
        private static Dictionary<string, Type> viewTypes;

        /// <summary>A resource's name by its id; kind is the Resource class's nested class (Id, Layout, String, ...).</summary>
        public static string ResourceName(string kind, int id)
        {
            LoadTable();
            // An id that no table knows gives null here, where Android's getResourceName throws
            // Resources.NotFoundException.
            return names != null && names.TryGetValue(kind, out var byId) && byId.TryGetValue(id, out var name) ? name
                : kind == "Id" ? AndroidIds.FirstOrDefault(p => p.Value == id).Key : null;
        }

        /// <summary>A resource's id by its name (0 when there is none).</summary>
        public static int ResourceId(string kind, string name)
        {
            LoadTable();
            return ids != null && ids.TryGetValue(kind, out var byName) && byName.TryGetValue(name, out var id) ? id
                : kind == "Id" && AndroidIds.TryGetValue(name, out id) ? id : 0;
        }

        /// <summary>Builds a view tree from Resources/layout (element names → view classes, attributes applied).</summary>
        public static View Inflate(Context context, int layoutId, ViewGroup root, bool attachToRoot)
        {
            var name = ResourceName("Layout", layoutId) ?? throw new Java.Lang.Exception($"Resource ID #0x{layoutId:x} is not a layout");
            var element = Xml(Path.Combine("Resources", "layout", name + ".xml")).Root;
            if (element.Name.LocalName == "merge")
            {
                AddChildren(context, element, root ?? throw new Java.Lang.Exception("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true"));
                return root;
            }

            // With a root and attachToRoot false, the root is ignored here, whereas Android uses
            // it to give the view its layout parameters.
            var view = Build(context, element);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }

            return view;
        }

        /// <summary>A string resource's value from Resources/values.</summary>
        public static string GetString(int id) => Text(Value("string", ResourceName("String", id), id));

        /// <summary>A string-array resource's items.</summary>
        public static string[] GetStringArray(int id) => Value("array", ResourceName("Array", id), id).Elements("item").Select(Text).ToArray();

        /// <summary>A colour resource's ARGB value.</summary>
        public static int GetColor(int id) => ParseColor(Text(Value("color", ResourceName("Color", id), id)));

        /// <summary>A drawable resource, with its image's size.</summary>
        public static Drawable GetDrawable(int id)
        {
            var file = DrawableFile(id);
            var size = new byte[24];
            // Only a PNG's header gives a size (big-endian width at byte 16, height at byte 20);
            // any other file, an XML drawable included, comes out 0 × 0.
            if (file != null && file.EndsWith(".png"))
            {
                using (var stream = File.OpenRead(file))
                {
                    stream.Read(size, 0, 24);
                }
            }

            return new Drawable(id, (size[16] << 24) | (size[17] << 16) | (size[18] << 8) | size[19], (size[20] << 24) | (size[21] << 16) | (size[22] << 8) | size[23]);
        }

        /// <summary>A drawable resource's file.</summary>
        public static Stream OpenDrawable(int id) => File.OpenRead(DrawableFile(id) ?? throw new Java.Lang.Exception($"Resource ID #0x{id:x} has no drawable file"));

        /// <summary>The values a view's layout attributes (app namespace) give the asked styleable attributes.</summary>
        public static TypedArray ObtainStyledAttributes(Context context, IAttributeSet set, int[] attrs) =>
            new TypedArray(attrs.Select(a => set?.GetAttributeValue(AppNs.NamespaceName, ResourceName("Attribute", a) ?? "?")).Select(v => v == null ? null : ResolveValue(v)).ToArray());

        /// <summary>A value as a layout or manifest gives it: "@string/x" etc. resolved, anything else as it is.</summary>
        public static string ResolveValue(string value)
        {
            // Only string, color, dimen, integer and bool references are followed, and a dimen
            // comes back as its text, not converted to pixels as Android would.
            var m = Regex.Match(value ?? string.Empty, "^@(string|color|dimen|integer|bool)/(.+)$");
            return m.Success ? Text(Value(m.Groups[1].Value, m.Groups[2].Value, 0)) : value;
        }

        /// <summary>Java's String.format for what resource strings use (%s, %d, %1$s, %%, %n).</summary>
        public static string FormatJava(string format, object[] args)
        {
            var next = 0;
            // Width, precision and flags are not understood, and %f is written by Convert.ToString
            // rather than with Java's fixed six decimals.
            return Regex.Replace(format, "%(?:(\\d+)\\$)?([sdf%n])", m =>
            {
                if (m.Groups[2].Value == "%" || m.Groups[2].Value == "n")
                {
                    return m.Groups[2].Value == "%" ? "%" : "\n";
                }

                var arg = args[m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++];
                return Convert.ToString(arg is Java.Lang.Object o ? (object)Java.Lang.Boxed.Unwrap(o) : arg, CultureInfo.InvariantCulture);
            });
        }

        /// <summary>Fills a menu from Resources/menu (id, title, checked, visible, enabled).</summary>
        internal static void InflateMenu(IMenu menu, string name)
        {
            // Only top-level items are read: groups, submenus, icons and showAsAction are skipped,
            // and every item goes in group 0.
            foreach (var item in Xml(Path.Combine("Resources", "menu", name + ".xml")).Root.Elements("item"))
            {
                string A(string n) => (string)item.Attribute(AndroidNs + n);
                var added = menu.Add(0, ReferenceId(A("id")), int.TryParse(A("orderInCategory"), out var order) ? order : 0, ResolveValue(A("title")));
                added.SetChecked(A("checked") == "true").SetVisible(A("visible") != "false").SetEnabled(A("enabled") != "false");
            }
        }

        private static View Build(Context context, XElement e)
        {
            string A(string n) => (string)e.Attribute(AndroidNs + n);
            if (e.Name.LocalName == "include")
            {
                var included = Inflate(context, ResourceId("Layout", ((string)e.Attribute("layout")).Split('/').Last()), null, false);
                if (A("id") != null)
                {
                    included.Id = ReferenceId(A("id"));
                }

                return included;
            }

            var className = e.Name.LocalName == "view" ? (string)e.Attribute("class") : e.Name.LocalName;
            var type = ViewType(className) ?? throw new Java.Lang.Exception("Binary XML file: Error inflating class " + className);
            View view;
            try
            {
                var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
                view = (View)(ctor != null ? ctor.Invoke(new object[] { context, new AttributeSet(e) }) : Activator.CreateInstance(type, context));
            }
            catch (TargetInvocationException x)
            {
                ExceptionDispatchInfo.Capture(x.InnerException).Throw();
                throw;
            }

            // Layout parameters, padding, styles and every attribute not handled below are
            // ignored.
            if (A("id") != null)
            {
                view.Id = ReferenceId(A("id"));
            }

            if (A("visibility") != null)
            {
                view.Visibility = A("visibility") == "gone" ? ViewStates.Gone : A("visibility") == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            }

            if (A("enabled") != null)
            {
                view.Enabled = A("enabled") == "true";
            }

            if (A("clickable") == "true")
            {
                view.Clickable = true;
            }

            if (view is TextView text && A("text") != null)
            {
                text.Text = ResolveValue(A("text"));
            }

            if (view is TextView hinted && A("hint") != null)
            {
                hinted.Hint = ResolveValue(A("hint"));
            }

            if (view is CheckBox box && A("checked") == "true")
            {
                box.Checked = true;
            }

            if (view is ImageView image && A("src") != null)
            {
                image.SetImageResource(ResourceId("Drawable", A("src").Split('/').Last()));
            }

            if (view is LinearLayout linear && A("orientation") == "vertical")
            {
                linear.Orientation = Orientation.Vertical;
            }

            if (view is Google.Android.Material.BottomNavigation.BottomNavigationView bar && e.Attribute(AppNs + "menu") != null)
            {
                InflateMenu(bar.Menu, ((string)e.Attribute(AppNs + "menu")).Split('/').Last());
                if (bar.Menu.Size() > 0)
                {
                    bar.Menu.GetItem(0).SetChecked(true);
                }
            }

            if (view is ViewGroup group)
            {
                AddChildren(context, e, group);
            }

            return view;
        }

        private static void AddChildren(Context context, XElement e, ViewGroup parent)
        {
            // A requestFocus element is dropped rather than giving its parent the focus as Android
            // does.
            foreach (var child in e.Elements().Where(c => c.Name.LocalName != "requestFocus"))
            {
                parent.AddView(Build(context, child));
            }
        }

        /// <summary>"@+id/x", "@id/x" or "@android:id/x" → the id.</summary>
        private static int ReferenceId(string reference)
        {
            var name = reference.Split('/').Last();
            return reference.StartsWith("@android:") ? AndroidIds[name] : ResourceId("Id", name);
        }

        /// <summary>Framework names (TextView) from Android.Widget/Views/Webkit; dotted Java names case-insensitively; app classes by full name.</summary>
        private static Type ViewType(string name)
        {
            if (viewTypes == null || !Candidates(name).Any(viewTypes.ContainsKey))
            {
                viewTypes = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(Types)
                    .Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && t.FullName != null)
                    .GroupBy(t => t.FullName.ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First());
            }

            return Candidates(name).Where(viewTypes.ContainsKey).Select(c => viewTypes[c]).FirstOrDefault();
        }

        private static IEnumerable<string> Candidates(string name)
        {
            var lower = name.ToLowerInvariant();
            // Matching here is case-insensitive and also tries dotted names with a leading com. or
            // com.google. removed, which Android's class lookup does not.
            return lower.Contains(".")
                ? new[] { lower, Regex.Replace(lower, "^com\\.", string.Empty), Regex.Replace(lower, "^com\\.google\\.", string.Empty) }
                : new[] { "android.widget.", "android.views.", "android.webkit." }.Select(ns => ns + lower);
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>Reads the id ↔ name tables of the app's generated Resource class (found among the loaded assemblies).</summary>
        private static void LoadTable()
        {
            if (names != null)
            {
                return;
            }

            var classes = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !a.FullName.StartsWith("System") && !a.FullName.StartsWith("Microsoft"))
                .SelectMany(Types).Where(t => t.Name == "Resource" && t.GetNestedType("Layout") != null).SelectMany(t => t.GetNestedTypes()).ToList();
            if (classes.Count == 0)
            {
                return;
            }

            var fields = classes.SelectMany(c => c.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)).Select(f => new { Kind = c.Name, f.Name, Id = (int)f.GetValue(null) })).ToList();
            ids = fields.GroupBy(f => f.Kind).ToDictionary(g => g.Key, g => g.GroupBy(f => f.Name).ToDictionary(n => n.Key, n => n.First().Id));
            names = fields.GroupBy(f => f.Kind).ToDictionary(g => g.Key, g => g.GroupBy(f => f.Id).ToDictionary(n => n.Key, n => n.First().Name));
        }

        private static XDocument Xml(string relativePath)
        {
            lock (Files)
            {
                if (!Files.TryGetValue(relativePath, out var doc))
                {
                    var path = Path.Combine(AppDirectory, relativePath);
                    doc = Files[relativePath] = File.Exists(path) ? XDocument.Load(path) : throw new Java.Lang.Exception("Resource file not found: " + relativePath);
                }

                return doc;
            }
        }

        /// <summary>A value element of Resources/values by its type and name.</summary>
        private static XElement Value(string type, string name, int id)
        {
            if (values == null)
            {
                var folder = Path.Combine(AppDirectory, "Resources", "values");
                // Only Resources/values is read, never qualified folders such as values-fr,
                // whatever the current locale.
                values = Directory.GetFiles(folder, "*.xml").SelectMany(f => Xml(Path.Combine("Resources", "values", Path.GetFileName(f))).Root.Elements())
                    .Where(e => e.Attribute("name") != null)
                    .GroupBy(e => (e.Name.LocalName == "item" ? (string)e.Attribute("type") : Regex.Replace(e.Name.LocalName, "^(string|integer)-array$", "array")) + "/" + (string)e.Attribute("name"))
                    .ToDictionary(g => g.Key, g => g.Last());
            }

            return name != null && values.TryGetValue(type + "/" + name, out var value) ? value
                : throw new Java.Lang.Exception($"Resource ID #0x{id:x} ({type}/{name}) not found");
        }

        /// <summary>A string as aapt reads it: quotes keep whitespace, else runs of it become one space; escapes; references followed.</summary>
        private static string Text(XElement e)
        {
            var raw = e.Value;
            var quoted = raw.Length > 1 && raw.StartsWith("\"") && raw.EndsWith("\"");
            var text = quoted ? raw.Substring(1, raw.Length - 2) : Regex.Replace(raw.Trim(), "\\s+", " ");
            text = Regex.Replace(text, "\\\\(u[0-9a-fA-F]{4}|.)", m =>
            {
                var c = m.Groups[1].Value;
                return c.Length == 5 ? ((char)Convert.ToInt32(c.Substring(1), 16)).ToString() : c == "n" ? "\n" : c == "t" ? "\t" : c;
            });
            return text.StartsWith("@") && !text.StartsWith("@android") ? ResolveValue(text) : text;
        }

        private static int ParseColor(string value)
        {
            if (value.StartsWith("@android:color/"))
            {
                // Of the framework colors only white and black are known; any other gives 0, which
                // is transparent.
                return value.EndsWith("white") ? -1 : value.EndsWith("black") ? unchecked((int)0xFF000000) : 0;
            }

            var hex = value.TrimStart('#');
            hex = hex.Length <= 4 ? string.Concat(hex.Select(c => new string(c, 2))) : hex;
            return unchecked((int)uint.Parse(hex.Length == 6 ? "FF" + hex : hex, NumberStyles.HexNumber));
        }

        private static string DrawableFile(int id)
        {
            var name = ResourceName("Drawable", id);
            var folder = Path.Combine(AppDirectory, "Resources");
            // The first matching file in any drawable folder wins, without Android's choice by
            // screen density.
            return name == null || !Directory.Exists(folder) ? null : Directory.GetDirectories(folder, "drawable*")
                .SelectMany(d => Directory.GetFiles(d, name + ".*")).FirstOrDefault();
        }

        /// <summary>The attributes one layout element gives its view.</summary>
        private sealed class AttributeSet : Java.Lang.Object, IAttributeSet
        {
            private readonly List<XAttribute> attributes;
            public AttributeSet(XElement element) => attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
            public int AttributeCount => attributes.Count;
            public string GetAttributeName(int index) => attributes[index].Name.LocalName;
            public string GetAttributeValue(int index) => attributes[index].Value;
            public string GetAttributeValue(string namespaceUri, string name) => (string)attributes.FirstOrDefault(a => a.Name == XName.Get(name, namespaceUri ?? string.Empty));
        }
    }
}
