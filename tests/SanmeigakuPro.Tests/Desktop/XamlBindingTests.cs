/*
 * Walks up from the test output folder to the solution root and collects every .xaml under the two
 * view folders. One XamlFile checker runs per file; the test fails on any collected error, or when
 * 500 or fewer bindings were checked. Each checker makes two passes. Walk records a data-context
 * type per element, plus an item type for elements with ItemsSource. Check then parses each
 * recorded element's {Binding} attributes and resolves their paths by reflection through
 * ResolveProperty, which reports unknown members. All checkers append to one shared list;
 * ResolveQuietly removes what it added, so lookups made only to find an item type never report.
 */
using System.Reflection;
using System.Xml.Linq;
using SanmeigakuPro.Presentation.ViewModels;

namespace SanmeigakuPro.Tests.Desktop;

// WPF only shows a misspelt {Binding} as an empty field on Windows. This reads the views' XAML and
// resolves every binding path by reflection, starting from ShellViewModel (every view's
// DataContext). Inside an element with ItemsSource the paths are relative to the item type; a
// DataTemplate outside one counts only with a DataType; RelativeSource/ElementName bindings count
// when they read DataContext.X; Source= bindings are skipped.
public class XamlBindingTests
{
    [Fact]
    public void EveryBindingInTheViews_NamesAMemberOfTheViewModels()
    {
        var root = AppContext.BaseDirectory;
        // Climbs parent folders until the one holding SanmeigakuPro.slnx.
        while (!File.Exists(Path.Combine(root, "SanmeigakuPro.slnx")))
            root = Path.GetDirectoryName(root)!;
        // Folders that don't exist are skipped by the Where.
        var files = new[] { "SanmeigakuPro.Desktop/src", "FortuneKit.Wpf/src/Views" }
            .Select(d => Path.Combine(root, d))
            .Where(Directory.Exists)
            .SelectMany(d => Directory.GetFiles(d, "*.xaml", SearchOption.AllDirectories));

        var errors = new List<string>();
        var checkedCount = 0;
        foreach (var file in files)
            checkedCount += new XamlFile(file, typeof(ShellViewModel), errors).Check();

        Assert.Empty(errors);
        // The floor catches a run where most contexts end up unknown and nothing is checked, which
        // would otherwise leave errors empty and pass.
        Assert.True(checkedCount > 500, $"only {checkedCount} bindings were checked");
    }

    /// <summary>
    /// path is the XAML file, rootType the context of its root element, and errors the list shared
    /// by all files.
    /// </summary>
    private sealed class XamlFile(string path, Type rootType, List<string> errors)
    {
        // Properties whose bindings are two-way unless a Mode says otherwise: their source needs a setter.
        private static readonly HashSet<string> TwoWayByDefault =
        [
            "TextBox.Text", "ComboBox.Text", "DatePicker.SelectedDate", "Run.Text", "Slider.Value",
            "CheckBox.IsChecked", "RadioButton.IsChecked", "ToggleButton.IsChecked", "Expander.IsExpanded",
            "ComboBox.SelectedItem", "ComboBox.SelectedValue", "ComboBox.SelectedIndex",
            "ListBox.SelectedItem", "ListBox.SelectedValue", "ListBox.SelectedIndex",
            "ListView.SelectedItem", "ListView.SelectedValue", "ListView.SelectedIndex",
            "DataGrid.SelectedItem", "DataGrid.SelectedValue", "DataGrid.SelectedIndex",
            "TabControl.SelectedItem", "TabControl.SelectedIndex",
        ];

        /// <summary>
        /// Maps every walked element to its data-context type, with null meaning unknown. Check
        /// visits only these keys; a null context makes its bindings uncounted.
        /// </summary>
        private readonly Dictionary<XElement, Type?> _context = new();
        /// <summary>
        /// Set only for elements with ItemsSource. DisplayMemberPath and SelectedValuePath are
        /// resolved against it.
        /// </summary>
        private readonly Dictionary<XElement, Type?> _itemType = new();
        private int _checked;

        public int Check()
        {
            var document = XDocument.Load(path);
            // The root element starts with ShellViewModel as its context and not inside any items.
            Walk(document.Root!, rootType, fromItems: false);
            foreach (var element in _context.Keys)
                foreach (var attribute in element.Attributes())
                    CheckAttribute(element, attribute);
            return _checked;
        }

        // Records the data context of every element: DataType or the item type for templates,
        // DataContext="{Binding X}" where set, the item type below an element with ItemsSource.
        private void Walk(XElement element, Type? context, bool fromItems)
        {
            var name = element.Name.LocalName;
            // Property elements such as <ListBox.ItemTemplate> pass context and fromItems through
            // unchanged and are not recorded themselves. So a DataTemplate under
            // ListBox.ItemTemplate still sees the item type.
            if (name.Contains('.'))
            {
                foreach (var child in element.Elements()) Walk(child, context, fromItems);
                return;
            }
            if (name is "DataTemplate" or "HierarchicalDataTemplate")
                context = element.Attribute("DataType") is { } dataType ? ResolveMarkupType(element, dataType.Value) : fromItems ? context : null;
            // A DataContext binding through Source, RelativeSource or ElementName makes the
            // context unknown. Otherwise its path is resolved against the current context,
            // reporting errors under the label DataContext.
            if (element.Attribute("DataContext") is { } dataContext && Parse(dataContext.Value) is { } b)
                context = b.TryGetValue("Source", out _) || b.ContainsKey("RelativeSource") || b.ContainsKey("ElementName")
                    ? null
                    : Resolve(context, b.GetValueOrDefault("Path", ""), element, "DataContext");
            _context[element] = context;

            var itemsSource = element.Attribute("ItemsSource")?.Value;
            if (itemsSource is null)
            {
                // Without ItemsSource, children inherit the context and fromItems resets to false.
                foreach (var child in element.Elements()) Walk(child, context, false);
                return;
            }
            Type? collection = null;
            // An {x:Static} collection is typed through the named static member.
            if (itemsSource.StartsWith("{x:Static ", StringComparison.Ordinal))
                collection = ResolveMarkupType(element, itemsSource);
            else if (Parse(itemsSource) is { } ib && !ib.ContainsKey("Source") && !ib.ContainsKey("RelativeSource") && !ib.ContainsKey("ElementName"))
                collection = ResolveQuietly(context, ib.GetValueOrDefault("Path", ""));
            // A non-generic collection, a string or an unknown collection gives a null item type,
            // leaving the children's bindings unchecked.
            var item = ItemType(collection);
            _itemType[element] = item;
            foreach (var child in element.Elements()) Walk(child, item, true);
        }

        private void CheckAttribute(XElement element, XAttribute attribute)
        {
            var where = $"{Path.GetFileName(path)} <{element.Name.LocalName} {attribute.Name.LocalName}=\"{attribute.Value}\">";
            // These two attributes are plain paths, not bindings, and are resolved against the
            // element's item type. An empty value is ignored.
            if (attribute.Name.LocalName is "DisplayMemberPath" or "SelectedValuePath")
            {
                if (_itemType.GetValueOrDefault(element) is { } item && attribute.Value.Length > 0)
                {
                    _checked++;
                    Resolve(item, attribute.Value, element, where);
                }
                return;
            }
            // DataContext was already resolved in Walk. Values that are not {Binding} markup and
            // Source bindings are skipped.
            if (attribute.Name.LocalName == "DataContext" || Parse(attribute.Value) is not { } binding || binding.ContainsKey("Source"))
                return;

            var bindingPath = binding.GetValueOrDefault("Path", "");
            var context = _context[element];
            // Such bindings are checked only when their path reads DataContext.X. For example,
            // "{Binding DataContext.Save, RelativeSource={RelativeSource AncestorType=Window}}"
            // becomes Save, resolved against the nearest Window ancestor's recorded context.
            // ElementName looks up the walked element with a matching x:Name.
            if (binding.TryGetValue("RelativeSource", out var relative) || binding.TryGetValue("ElementName", out _))
            {
                if (!bindingPath.StartsWith("DataContext.", StringComparison.Ordinal)) return;
                bindingPath = bindingPath["DataContext.".Length..];
                var target = relative is null
                    ? _context.Keys.FirstOrDefault(e => e.Attribute(XName.Get("Name", "http://schemas.microsoft.com/winfx/2006/xaml"))?.Value == binding["ElementName"])
                    : element.Ancestors().FirstOrDefault(e => e.Name.LocalName == AncestorType(relative));
                context = target is null ? null : _context.GetValueOrDefault(target);
            }
            // An unknown context means the binding is neither checked nor counted.
            if (context is null) return;

            _checked++;
            var resolvedProperty = ResolveProperty(context, bindingPath, element, where);
            // With no Mode, TwoWay is assumed, but it matters only for the properties in
            // TwoWayByDefault. Any explicit other mode skips the setter check.
            var mode = binding.GetValueOrDefault("Mode", "TwoWay");
            if (resolvedProperty is { } property && mode == "TwoWay"
                && TwoWayByDefault.Contains(element.Name.LocalName + "." + attribute.Name.LocalName)
                && property.SetMethod is not { IsPublic: true })
                errors.Add($"{where}: {property.DeclaringType?.Name}.{property.Name} has no public setter for a two-way binding");
        }

        /// <summary>
        /// Returns the type at the end of the path instead of the property; errors are reported.
        /// </summary>
        private Type? Resolve(Type? type, string bindingPath, XElement element, string where)
        {
            if (type is null) return null;
            _ = ResolveProperty(type, bindingPath, element, where, out var result);
            return result;
        }

        private Type? ResolveQuietly(Type? type, string bindingPath)
        {
            if (type is null) return null;
            // Errors added during this lookup are removed again, so only the resulting type is
            // kept.
            var before = errors.Count;
            _ = ResolveProperty(type, bindingPath, null, "", out var result);
            errors.RemoveRange(before, errors.Count - before);
            return result;
        }

        private PropertyInfo? ResolveProperty(Type type, string bindingPath, XElement element, string where) =>
            ResolveProperty(type, bindingPath, element, where, out _);

        // Follows "A.B/C[0].D": '.' reads a property, '/' and [i] step into the item type.
        // Returns the last property read (null for "{Binding}"); an unknown member is an error.
        private PropertyInfo? ResolveProperty(Type type, string bindingPath, XElement? element, string where, out Type? result)
        {
            result = type;
            PropertyInfo? last = null;
            var trimmed = bindingPath.Trim();
            // "{Binding}" and "." bind the context itself: null property, result left as the input
            // type.
            if (trimmed is "" or ".") return null;
            foreach (var segment in trimmed.Split('.'))
            {
                var parts = segment.Split('/');
                for (var i = 0; i < parts.Length; i++)
                {
                    // A '/' steps into the current collection's item type before reading the next
                    // part.
                    if (i > 0) result = ItemType(result);
                    var part = parts[i];
                    var indexed = part.IndexOf('[');
                    if (indexed >= 0) part = part[..indexed];
                    // An object-typed or unknown step, or an attached-property part like
                    // "(Grid.Row)", ends resolution silently: no error, null result.
                    if (result is null || result == typeof(object) || part.StartsWith('(')) { result = null; return null; }
                    if (part.Length > 0)
                    {
                        var owner = result;
                        // Properties inherited from base interfaces are not returned by
                        // GetProperties on an interface, so they are added. Indexers are excluded.
                        last = owner.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                            .Concat(owner.IsInterface ? owner.GetInterfaces().SelectMany(x => x.GetProperties()) : [])
                            .FirstOrDefault(p => p.Name == part && p.GetIndexParameters().Length == 0);
                        if (last is null)
                        {
                            errors.Add($"{where}: {owner.Name} has no property '{part}' (path '{bindingPath}')");
                            result = null;
                            return null;
                        }
                        // Nullable<T> is unwrapped so later segments read T's members.
                        result = Nullable.GetUnderlyingType(last.PropertyType) ?? last.PropertyType;
                    }
                    if (indexed >= 0) result = ItemType(result);
                }
            }
            return last;
        }

        private static Type? ItemType(Type? collection)
        {
            // string implements IEnumerable<char> but is treated as no collection.
            if (collection is null || collection == typeof(string)) return null;
            // Uses the type itself if it is IEnumerable<T>, otherwise its first implemented
            // IEnumerable<> interface. A non-generic collection gives null.
            var enumerable = collection.IsGenericType && collection.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? collection
                : collection.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable?.GetGenericArguments()[0];
        }

        // {x:Type p:Name} gives the type; {x:Static p:Name.Member} the member's type. The prefix
        // must map to "clr-namespace:N;assembly=A".
        private Type? ResolveMarkupType(XElement element, string markup)
        {
            // "{x:Type p:Name}" splits into "x:Type" and "p:Name".
            var inner = markup.Trim().TrimStart('{').TrimEnd('}').Split(' ', 2);
            if (inner.Length < 2) return null;
            var isStatic = inner[0] == "x:Static";
            var qualified = inner[1].Trim();
            var colon = qualified.IndexOf(':');
            var xmlns = element.GetNamespaceOfPrefix(qualified[..colon])?.NamespaceName ?? "";
            var typeName = qualified[(colon + 1)..];
            var memberName = "";
            if (isStatic)
            {
                // For x:Static the part after the last dot is the member: "p:Settings.Items" gives
                // type Settings, member Items.
                memberName = typeName[(typeName.LastIndexOf('.') + 1)..];
                typeName = typeName[..typeName.LastIndexOf('.')];
            }
            var parts = xmlns.Split(';');
            // Only prefixes mapped to a clr-namespace with an assembly part are resolved; any
            // other mapping gives null without an error.
            if (!parts[0].StartsWith("clr-namespace:", StringComparison.Ordinal) || parts.Length < 2) return null;
            var assembly = Assembly.Load(parts[1]["assembly=".Length..]);
            var type = assembly.GetType(parts[0]["clr-namespace:".Length..] + "." + typeName);
            if (type is null)
            {
                // A clr-namespace type that does not exist is an error.
                errors.Add($"{Path.GetFileName(path)}: {markup} names no type");
                return null;
            }
            if (!isStatic) return type;
            var member = type.GetMember(memberName, BindingFlags.Public | BindingFlags.Static).FirstOrDefault();
            // Gives the static property's or field's type, or null for any other member or none.
            return member switch
            {
                PropertyInfo p => p.PropertyType,
                FieldInfo f => f.FieldType,
                _ => null,
            };
        }

        private static string AncestorType(string relativeSource)
        {
            var at = relativeSource.IndexOf("AncestorType=", StringComparison.Ordinal);
            // Without AncestorType (for example Self), "" matches no ancestor, so the binding ends
            // up with no context and is skipped.
            if (at < 0) return "";
            // "{RelativeSource AncestorType={x:Type local:MyView}}" reduces to "local:MyView",
            // then to "MyView" once the prefix is removed. The result is compared with element
            // local names.
            var name = relativeSource[(at + "AncestorType=".Length)..].Replace("{x:Type", "").Trim(' ', '{', '}');
            name = name.Split(',', '}')[0].Trim();
            return name[(name.IndexOf(':') + 1)..];
        }

        // "{Binding A.B, Mode=OneWay, Converter={StaticResource X}}" → Path=A.B, Mode=OneWay, Converter=...
        private static Dictionary<string, string>? Parse(string value)
        {
            var text = value.Trim();
            if (!text.StartsWith("{Binding", StringComparison.Ordinal) || !text.EndsWith('}')) return null;
            var inner = text["{Binding".Length..^1];
            // Rejects markup that only starts with the same letters, such as a longer extension
            // name.
            if (inner.Length > 0 && !char.IsWhiteSpace(inner[0])) return null;
            // Path defaults to empty, which ResolveProperty treats as the context itself.
            var result = new Dictionary<string, string> { ["Path"] = "" };
            var depth = 0;
            var quoted = false;
            var start = 0;
            // Runs one past the end with a sentinel comma so the last token is flushed.
            for (var i = 0; i <= inner.Length; i++)
            {
                var c = i < inner.Length ? inner[i] : ',';
                // Quoted text toggles off splitting, so "StringFormat='{0}, {1}'" stays one token.
                if (c == '\'') quoted = !quoted;
                else if (!quoted && c == '{') depth++;
                else if (!quoted && c == '}') depth--;
                else if (!quoted && depth == 0 && c == ',')
                {
                    var token = inner[start..i].Trim();
                    start = i + 1;
                    if (token.Length == 0) continue;
                    var equals = token.IndexOf('=');
                    // A token with no '=', or with a '{' before its first '=', is the positional
                    // path. "Converter={StaticResource X}" has '=' first, so it becomes a named
                    // entry.
                    if (equals < 0 || token.IndexOf('{') is var brace && brace >= 0 && brace < equals)
                        result["Path"] = token;
                    else
                        result[token[..equals].Trim()] = token[(equals + 1)..].Trim();
                }
            }
            return result;
        }
    }
}
