using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Waf.Applications;
using System.Xml.Linq;
using Draviza.Piro.ViewModels.Tests;
using Draviza.Piro.ViewModels.Views;
using Xunit;

namespace Draviza.Piro.Presentation.Tests
{
    /// <summary>
    /// The views of part 010 bind by name: each view's data context is the view model that takes its
    /// view interface (ViewModel&lt;IView&gt;), so a binding path that names no public member of it (or of the
    /// items a list shows, or of the data context an element sets) shows nothing in the window. A binding
    /// that is two-way by default (no Mode) must name a member it can set: WPF throws otherwise.
    /// </summary>
    public class BindingPathTests
    {
        // Where an items control's items become the data context: its templates, columns and styles.
        private static readonly string[] ItemProperties = { "ItemTemplate", "ItemContainerStyle", "Columns", "RowStyle", "CellStyle", "RowDetailsTemplate" };
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        // The properties WPF binds two-way by default (and Text on a text or combo box, not a TextBlock).
        private static readonly string[] TwoWay = { "IsChecked", "SelectedItem", "SelectedValue", "SelectedIndex", "SelectedDate", "Value", "IsExpanded", "IsSelected", "IsOpen", "IsDropDownOpen" };

        [Fact]
        public void EveryBindingPathOfTheViews_NamesAPublicMemberOfItsDataContext()
        {
            // A view model takes its view in its constructor (ViewModel<IView> or a pane's IView).
            var viewModels = ProgramTestBase.LoadableTypes(typeof(IMainWindowView).Assembly)
                .Where(IsViewModel)
                .SelectMany(type => type.GetConstructors().SelectMany(constructor => constructor.GetParameters())
                    .Where(parameter => typeof(IView).IsAssignableFrom(parameter.ParameterType))
                    .Select(parameter => new { View = parameter.ParameterType.Name, ViewModel = type }))
                .ToLookup(pair => pair.View, pair => pair.ViewModel);
            // The view interfaces each view's code declares.
            string code = string.Join("\n", Directory.GetFiles(SourceFolder(), "*.cs", SearchOption.AllDirectories).Select(File.ReadAllText));
            var errors = new List<string>();
            foreach (string file in Directory.GetFiles(Path.Combine(SourceFolder(), "Views"), "*.xaml", SearchOption.AllDirectories))
            {
                XElement root = XDocument.Load(file).Root;
                string className = ((string)root.Attribute(Xaml + "Class")).Split('.').Last();
                Match declaration = Regex.Match(code, @"partial class " + className + @"\s*:([^{]+)");
                Type viewModel = declaration.Groups[1].Value.Split(',').Select(name => name.Trim())
                    .SelectMany(name => viewModels[name]).FirstOrDefault();
                var found = new List<string>();
                Check(root, viewModel, Path.GetFileName(file), found);
                if (viewModel == null && found.Count > 0)
                {
                    errors.Add(Path.GetFileName(file) + ": no view model takes its view interface");
                }
                errors.AddRange(found);
            }
            Assert.True(errors.Count == 0, string.Join(Environment.NewLine, errors));
        }

        private static bool IsViewModel(Type type)
        {
            try
            {
                return typeof(ViewModel).IsAssignableFrom(type) && !type.IsAbstract;
            }
            catch (TypeLoadException)
            {
                // Under Mono the types on WPF's drawing classes do not load: none of them is a view model.
                return false;
            }
        }

        private static void Check(XElement element, Type context, string file, List<string> errors)
        {
            Type itemContext = null;
            string dataContext = BindingPath(element.Attribute("DataContext"));
            if (dataContext != null)
            {
                context = Resolve(context, dataContext, file, element, errors);
            }
            foreach (XAttribute attribute in element.Attributes().Where(a => a.Name.LocalName != "DataContext"))
            {
                string path = BindingPath(attribute);
                if (path == null)
                {
                    continue;
                }
                string property = element.Name.LocalName == "Setter" ? (string)element.Attribute("Property") : attribute.Name.LocalName;
                bool twoWay = !attribute.Value.Contains("Mode=") && (TwoWay.Contains(property) || property == "Text" && element.Name.LocalName.EndsWith("Box"));
                Type type = Resolve(context, path, file, element, errors, twoWay);
                if (attribute.Name.LocalName == "ItemsSource")
                {
                    itemContext = ItemType(type);
                }
            }
            // A container style that sets the item's Header makes that header the item template's data context.
            string header = element.Elements().Where(child => child.Name.LocalName.EndsWith(".ItemContainerStyle")).Descendants()
                .Where(setter => (string)setter.Attribute("Property") == "Header").Select(setter => BindingPath(setter.Attribute("Value"))).FirstOrDefault();
            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                if (name.EndsWith(".Resources"))
                {
                    // Resources are used where the XAML names them: their data context is not known here.
                    Check(child, null, file, errors);
                }
                else if (name.Contains(".") && ItemProperties.Contains(name.Substring(name.IndexOf('.') + 1)))
                {
                    Check(child, header != null && name.EndsWith(".ItemTemplate") ? Resolve(itemContext, header, file, element, errors) : itemContext, file, errors);
                }
                else
                {
                    Check(child, context, file, errors);
                }
            }
        }

        /// <summary>The path a {Binding} names; null where it names none or binds to another source.</summary>
        private static string BindingPath(XAttribute attribute)
        {
            if (attribute == null || !attribute.Value.StartsWith("{Binding"))
            {
                return null;
            }
            string inner = attribute.Value.Substring("{Binding".Length, attribute.Value.Length - "{Binding".Length - 1);
            var parts = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i <= inner.Length; i++)
            {
                if (i == inner.Length || (inner[i] == ',' && depth == 0))
                {
                    parts.Add(inner.Substring(start, i - start).Trim());
                    start = i + 1;
                }
                else if (inner[i] == '{')
                {
                    depth++;
                }
                else if (inner[i] == '}')
                {
                    depth--;
                }
            }
            if (parts.Any(part => part.StartsWith("ElementName") || part.StartsWith("RelativeSource") || part.StartsWith("Source")))
            {
                return null;
            }
            string path = parts.Where(part => !part.Contains("=")).Concat(parts.Where(part => part.StartsWith("Path="))
                .Select(part => part.Substring("Path=".Length))).FirstOrDefault(part => part.Length > 0);
            return path == "." ? null : path;
        }

        /// <summary>The type the path leads to; null where it is not known (an object, an indexer).</summary>
        private static Type Resolve(Type context, string path, string file, XElement element, List<string> errors, bool twoWay = false)
        {
            PropertyInfo property = null;
            foreach (string name in path.Split('.'))
            {
                if (context == null || context == typeof(object) || name.Contains("[") || name.Contains("("))
                {
                    return null;
                }
                property = new[] { context }.Concat(context.GetInterfaces())
                    .SelectMany(type => type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    .FirstOrDefault(candidate => candidate.Name == name);
                if (property == null)
                {
                    errors.Add(string.Format("{0}: {1} binds '{2}', which {3} lacks", file,
                        (string)element.Attribute(Xaml + "Name") ?? element.Name.LocalName, path, context.Name));
                    return null;
                }
                context = property.PropertyType;
            }
            if (twoWay && property.GetSetMethod() == null)
            {
                errors.Add(string.Format("{0}: {1} binds '{2}' two-way, which cannot be set", file, (string)element.Attribute(Xaml + "Name") ?? element.Name.LocalName, path));
            }
            return context;
        }

        private static Type ItemType(Type list)
        {
            if (list == null || list == typeof(string))
            {
                return null;
            }
            if (list.IsArray)
            {
                return list.GetElementType();
            }
            Type enumerable = new[] { list }.Concat(list.GetInterfaces())
                .FirstOrDefault(type => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable == null ? null : enumerable.GetGenericArguments()[0];
        }

        private static string SourceFolder()
        {
            string folder = Path.GetDirectoryName(typeof(BindingPathTests).Assembly.Location);
            while (!File.Exists(Path.Combine(folder, "Piro.sln")))
            {
                folder = Path.GetDirectoryName(folder);
            }
            return Path.Combine(folder, "DravizaPiroPresentation", "src");
        }
    }
}
