using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NeatView.ViewModels;
using Newtonsoft.Json.Linq;

/// <summary>
/// Finding and describing the elements of the main window for the automation tools: a tab is named by its index
/// or title (FileOperations.FindDialog, blank = the selected tab), an element by its x:Name, its automation name or
/// its text.
/// </summary>
internal static partial class VisualAncestorsHelper
{
	/// <summary>
	/// The tab found by index or title; throws the tools' not-found error.
	/// </summary>
	internal static DialogViewModel FindTab(string window)
	{
		FileOperations.EnsureInitialized();
		DialogViewModel dialog = FileOperations.FindDialog(window);
		if (dialog == null)
		{
			throw new CodedException(StringTable.Lookup(-1905537963),
				StringTable.Lookup(-1905535964) + window + StringTable.Lookup(-1905535552));
		}
		return dialog;
	}

	/// <summary>
	/// Where elements are looked for: the view of the named tab, or for a blank name the whole main window (so
	/// the menu and the overlay dialogs are found too).
	/// </summary>
	internal static FrameworkElement GetScope(string window)
	{
		if (string.IsNullOrWhiteSpace(window))
		{
			FileOperations.EnsureInitialized();
			return Application.Current.MainWindow;
		}

		FrameworkElement view = FindTab(window).Control as FrameworkElement;
		if (view == null)
		{
			throw new CodedException(StringTable.Lookup(-1905535305), StringTable.Lookup(-1905535417));
		}
		return view;
	}

	/// <summary>
	/// Every FrameworkElement below the root (breadth first, the root included).
	/// </summary>
	internal static IEnumerable<FrameworkElement> GetDescendants(DependencyObject root, bool includeHidden)
	{
		return NeatView.Controls.VisualTreeExtensions.GetVisualDescendants(root, current => !includeHidden && current is FrameworkElement { IsVisible: false }).OfType<FrameworkElement>();
	}

	/// <summary>
	/// The text an element shows: a text box's or text block's text, a header or content given as text, or its
	/// automation name.
	/// </summary>
	internal static string GetText(FrameworkElement element)
	{
		switch (element)
		{
			case TextBox textBox:
				return textBox.Text;
			case PasswordBox _:
				return null;
			case TextBlock textBlock:
				return textBlock.Text;
			case ComboBox comboBox:
				return comboBox.Text;
			case HeaderedItemsControl headered when headered.Header is string header:
				return header;
			case HeaderedContentControl headeredContent when headeredContent.Header is string contentHeader:
				return contentHeader;
			case ContentControl content when content.Content is string text:
				return text;
		}

		string name = AutomationProperties.GetName(element);
		return string.IsNullOrEmpty(name) ? null : name;
	}

	/// <summary>
	/// The element named by the query in the scope: an exact x:Name or automation name first, then an exact text,
	/// then a text that contains the query. Interactive elements win over the text blocks inside them.
	/// </summary>
	internal static FrameworkElement FindElement(FrameworkElement scope, string query)
	{
		if (string.IsNullOrWhiteSpace(query))
		{
			throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905605612));
		}

		string search = query.Trim();
		List<FrameworkElement> elements = GetDescendants(scope, false).ToList();
		FrameworkElement found =
			elements.FirstOrDefault(e => string.Equals(e.Name, search, StringComparison.OrdinalIgnoreCase))
			?? elements.FirstOrDefault(e => string.Equals(AutomationProperties.GetName(e), search, StringComparison.OrdinalIgnoreCase))
			?? elements.FirstOrDefault(e => IsInteractive(e) && string.Equals(GetText(e), search, StringComparison.OrdinalIgnoreCase))
			?? elements.FirstOrDefault(e => string.Equals(GetText(e), search, StringComparison.OrdinalIgnoreCase))
			?? elements.FirstOrDefault(e => IsInteractive(e) && (GetText(e) ?? string.Empty).IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
			?? elements.FirstOrDefault(e => (GetText(e) ?? string.Empty).IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0);
		if (found == null)
		{
			throw new CodedException(StringTable.Lookup(-1905537963),
				StringTable.Lookup(-1905525114) + search + StringTable.Lookup(-1905547971));
		}

		// A text inside a button or a list item stands for the button or the item.
		if (!IsInteractive(found))
		{
			FrameworkElement owner = found.GetParents().TakeWhile(parent => parent != scope).FirstOrDefault(IsInteractive);
			if (owner != null)
			{
				return owner;
			}
		}
		return found;
	}

	internal static bool IsInteractive(FrameworkElement element)
	{
		return element is ButtonBase || element is TextBoxBase || element is PasswordBox || element is Selector
			|| element is MenuItem || element is ListBoxItem || element is TreeViewItem || element is ComboBoxItem;
	}

	/// <summary>
	/// An element as the tools report it: type, name, text, path of named parents, enabled and checked state,
	/// and a list's item count and selection.
	/// </summary>
	internal static JObject Describe(FrameworkElement element)
	{
		JObject result = new JObject
		{
			["type"] = element.GetType().Name,
			["name"] = string.IsNullOrEmpty(element.Name) ? null : element.Name,
			["text"] = GetText(element),
			["path"] = GetPath(element),
			["enabled"] = element.IsEnabled,
			["visible"] = element.IsVisible
		};
		if (element is ToggleButton toggle)
		{
			result["checked"] = toggle.IsChecked;
		}
		if (element is Selector selector)
		{
			result["itemCount"] = selector.Items.Count;
			result["selectedIndex"] = selector.SelectedIndex;
		}
		if (element is ItemsControl items && !(element is Selector))
		{
			result["itemCount"] = items.Items.Count;
		}
		return result;
	}

	/// <summary>
	/// The x:Names of the element's named parents, outermost first, and its own.
	/// </summary>
	internal static string GetPath(FrameworkElement element)
	{
		List<string> names = element.GetParents().Where(parent => !string.IsNullOrEmpty(parent.Name)).Select(parent => parent.Name).Reverse().ToList();
		names.Add(string.IsNullOrEmpty(element.Name) ? element.GetType().Name : element.Name);
		return string.Join("/", names);
	}

	/// <summary>
	/// Follows a dotted property path (a number indexes a list) from the object; throws when a step is missing.
	/// </summary>
	internal static object ReadPath(object source, string path, out object owner, out PropertyInfo property)
	{
		owner = null;
		property = null;
		object current = source;
		if (string.IsNullOrWhiteSpace(path))
		{
			return current;
		}

		foreach (string step in path.Split(new[] { '.', '/' }, StringSplitOptions.RemoveEmptyEntries))
		{
			if (current == null)
			{
				throw new CodedException(StringTable.Lookup(-1905537963), StringTable.Lookup(-1905525114) + path + StringTable.Lookup(-1905547971));
			}

			int index;
			if (int.TryParse(step, out index) && current is IEnumerable list && !(current is string))
			{
				owner = null;
				property = null;
				current = list.Cast<object>().Skip(index).FirstOrDefault();
				continue;
			}

			PropertyInfo found = current.GetType().GetProperty(step, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
			if (found == null || found.GetIndexParameters().Length > 0)
			{
				throw new CodedException(StringTable.Lookup(-1905537963), StringTable.Lookup(-1905525114) + step + StringTable.Lookup(-1905547971));
			}
			owner = current;
			property = found;
			current = found.GetValue(current);
		}
		return current;
	}

	/// <summary>
	/// A value as JSON: plain values as they are, lists as their first items, other objects as their type name
	/// and text (view models hold windows and services that cannot be written out).
	/// </summary>
	internal static JToken ToJson(object value, int depth = 1)
	{
		if (value == null)
		{
			return JValue.CreateNull();
		}
		Type type = value.GetType();
		if (value is string || type.IsPrimitive || type.IsEnum || value is decimal || value is DateTime || value is DateTimeOffset || value is TimeSpan || value is Guid)
		{
			return type.IsEnum ? new JValue(value.ToString()) : new JValue(value);
		}
		if (value is IEnumerable list && depth > 0)
		{
			return new JArray(list.Cast<object>().Take(100).Select(item => ToJson(item, depth - 1)).ToArray());
		}
		if (depth > 0)
		{
			JObject result = new JObject { ["$type"] = type.Name };
			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (property.GetIndexParameters().Length > 0 || !IsPlain(property.PropertyType))
				{
					continue;
				}
				try
				{
					result[property.Name] = ToJson(property.GetValue(value), 0);
				}
				catch (Exception)
				{
				}
			}
			return result;
		}
		return new JValue(value.ToString());
	}

	private static bool IsPlain(Type type)
	{
		Type plain = Nullable.GetUnderlyingType(type) ?? type;
		return plain == typeof(string) || plain.IsPrimitive || plain.IsEnum || plain == typeof(decimal) || plain == typeof(DateTime)
			|| plain == typeof(DateTimeOffset) || plain == typeof(TimeSpan) || plain == typeof(Guid);
	}

	/// <summary>
	/// A JSON argument converted to the type a property or parameter wants.
	/// </summary>
	internal static object FromJson(JToken value, Type type)
	{
		if (value == null || value.Type == JTokenType.Null)
		{
			return null;
		}
		Type target = Nullable.GetUnderlyingType(type) ?? type;
		if (target.IsEnum && value.Type == JTokenType.String)
		{
			return Enum.Parse(target, (string)value, true);
		}
		return value.ToObject(type);
	}
}
