using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NeatView.Controls;
using NeatView.ViewModels;
using Mcp.Bridge;
using Newtonsoft.Json.Linq;

/// <summary>
/// The automation tools that read the main window (its element tree, texts, lists, focus, menu, screenshots),
/// wait for a text, select list items and set the window's state. A tab is named by index or title; for the element
/// tools a blank name means the whole main window (menu and dialogs included), for the view-model lists the selected tab.
/// </summary>
internal static partial class VisualAncestorsHelper
{
	/// <summary>
	/// The element tree of a tab down to <paramref name="depth"/> levels (6 by default, at most 20): every
	/// element with <paramref name="includeUnnamed"/>, otherwise only named, interactive or text-showing ones (the
	/// others' children move up); hidden ones only with <paramref name="includeHidden"/>.
	/// </summary>
	public static Task<JObject> GetElementTreeAsync(string window, bool includeUnnamed, bool includeHidden, int depth)
	{
		return McpEnvironment.RunOnUiThreadAsync(() =>
		{
			FrameworkElement scope = GetScope(window);
			int levels = depth <= 0 ? 6 : Math.Min(depth, 20);
			JArray tree = BuildTree(scope, levels, includeUnnamed, includeHidden);
			return Task.FromResult(McpEnvelope.Ok(new JObject { ["tree"] = tree }));
		});
	}

	/// <summary>
	/// The texts a tab shows, in tree order (each once); hidden ones only with <paramref name="includeHidden"/>.
	/// </summary>
	public static Task<JObject> GetTextsAsync(string window, bool includeHidden)
	{
		return McpEnvironment.RunOnUiThreadAsync(() =>
		{
			FrameworkElement scope = GetScope(window);
			List<string> texts = GetDescendants(scope, includeHidden)
				.Where(e => e is TextBlock || e is TextBox || e is ContentControl || e is HeaderedItemsControl)
				.Select(GetText)
				.Where(text => !string.IsNullOrWhiteSpace(text))
				.Distinct()
				.Take(1000)
				.ToList();
			return Task.FromResult(McpEnvelope.Ok(new JObject { ["texts"] = new JArray(texts.ToArray()), ["count"] = texts.Count }));
		});
	}

	/// <summary>
	/// The items of a list of the tab's view model (its dotted path), a page at a time, those whose text contains
	/// <paramref name="filter"/> when one is given.
	/// </summary>
	public static Task<JObject> ListItemsAsync(string window, string path, int offset, int limit, string filter)
	{
		return McpEnvironment.RunOnUiThreadAsync(() =>
		{
			List<KeyValuePair<int, object>> items = ReadList(window, path)
				.Where(pair => string.IsNullOrEmpty(filter) || ItemText(pair.Value).IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
				.ToList();
			int skip = Math.Max(0, offset);
			int take = FileToolHandlers.ClampPageSize(limit, 50);
			JArray page = new JArray(items.Skip(skip).Take(take)
				.Select(pair => new JObject { ["index"] = pair.Key, ["text"] = ItemText(pair.Value), ["item"] = ToJson(pair.Value) })
				.ToArray());
			return Task.FromResult(McpEnvelope.Ok(new JObject
			{
				["items"] = page,
				["count"] = page.Count,
				["offset"] = skip,
				["total"] = items.Count,
				["hasMore"] = skip + page.Count < items.Count
			}));
		});
	}

	/// <summary>
	/// Selects item <paramref name="index"/> of a list element of a tab (blank name: the tab's first list),
	/// waiting up to <paramref name="timeoutMs"/> (5 s by default) for the list to have it; with
	/// <paramref name="open"/> the item is also double-clicked. Without an index (-1) the list's items are returned.
	/// </summary>
	public static async Task<JObject> SelectListItemAsync(string window, string list, int index, bool open, int timeoutMs)
	{
		DateTime until = DateTime.UtcNow.AddMilliseconds(timeoutMs > 0 ? Math.Min(timeoutMs, 60000) : 5000);
		while (true)
		{
			JObject result = await McpEnvironment.RunOnUiThreadAsync(() =>
			{
				FrameworkElement scope = GetScope(window);
				Selector selector = string.IsNullOrWhiteSpace(list)
					? GetDescendants(scope, false).OfType<Selector>().FirstOrDefault()
					: FindElement(scope, list) as Selector;
				if (selector == null)
				{
					throw new CodedException(StringTable.Lookup(-1905537963), StringTable.Lookup(-1905525114) + list + StringTable.Lookup(-1905547971));
				}

				if (index < 0)
				{
					JArray texts = new JArray(selector.Items.Cast<object>().Take(500).Select(ItemText).ToArray());
					return Task.FromResult(McpEnvelope.Ok(new JObject { ["items"] = texts, ["count"] = selector.Items.Count, ["selectedIndex"] = selector.SelectedIndex }));
				}
				if (index >= selector.Items.Count)
				{
					return Task.FromResult<JObject>(null);
				}

				selector.SelectedIndex = index;
				FrameworkElement container = selector.ItemContainerGenerator.ContainerFromIndex(index) as FrameworkElement;
				if (container != null)
				{
					container.BringIntoView();
					container.Focus();
					if (open && container is Control control)
					{
						control.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Left) { RoutedEvent = Control.MouseDoubleClickEvent });
					}
				}
				return Task.FromResult(McpEnvelope.Ok(new JObject
				{
					["list"] = GetPath(selector),
					["selectedIndex"] = selector.SelectedIndex,
					["text"] = ItemText(selector.SelectedItem),
					["opened"] = open && container != null
				}));
			});

			if (result != null)
			{
				return result;
			}
			if (DateTime.UtcNow > until)
			{
				throw new CodedException(StringTable.Lookup(-1905562033), StringTable.Lookup(-1905525114) + index.ToString() + StringTable.Lookup(-1905547971));
			}
			await Task.Delay(200);
		}
	}

	/// <summary>
	/// The elements of a tab whose text or name contains <paramref name="text"/>.
	/// </summary>
	public static Task<JObject> FindElementsAsync(string window, string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905605612));
		}

		return McpEnvironment.RunOnUiThreadAsync(() =>
		{
			JArray found = new JArray(FindByText(GetScope(window), text, false).Take(100).Select(Describe).ToArray());
			return Task.FromResult(McpEnvelope.Ok(new JObject { ["elements"] = found, ["count"] = found.Count }));
		});
	}

	/// <summary>
	/// Waits until a tab shows <paramref name="text"/> (the whole text with <paramref name="exact"/>), or until it
	/// no longer does with <paramref name="gone"/>; gives up after <paramref name="timeoutMs"/> (10 s by default,
	/// at most 60 s).
	/// </summary>
	public static async Task<JObject> WaitForTextAsync(string window, string text, bool exact, int timeoutMs, bool gone)
	{
		if (string.IsNullOrEmpty(text))
		{
			throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905605612));
		}

		DateTime started = DateTime.UtcNow;
		DateTime until = started.AddMilliseconds(timeoutMs > 0 ? Math.Min(timeoutMs, 60000) : 10000);
		while (true)
		{
			bool shown = await McpEnvironment.RunOnUiThreadAsync(() => Task.FromResult(FindByText(GetScope(window), text, exact).Any()));
			if (shown != gone)
			{
				return McpEnvelope.Ok(new JObject
				{
					["text"] = text,
					["shown"] = shown,
					["waitedMs"] = (int)(DateTime.UtcNow - started).TotalMilliseconds
				});
			}
			if (DateTime.UtcNow > until)
			{
				return McpEnvelope.Fail(StringTable.Lookup(-1905562033), StringTable.Lookup(-1905525114) + text + StringTable.Lookup(-1905547971));
			}
			await Task.Delay(200);
		}
	}

	/// <summary>
	/// The items of a list of the tab's view model (its dotted path) whose text contains <paramref name="text"/>,
	/// with their index in the list.
	/// </summary>
	public static Task<JObject> FindListItemsAsync(string window, string path, string text)
	{
		return McpEnvironment.RunOnUiThreadAsync(() =>
		{
			JArray matches = new JArray(ReadList(window, path)
				.Where(pair => string.IsNullOrEmpty(text) || ItemText(pair.Value).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
				.Take(100)
				.Select(pair => new JObject { ["index"] = pair.Key, ["text"] = ItemText(pair.Value), ["item"] = ToJson(pair.Value) })
				.ToArray());
			return Task.FromResult(McpEnvelope.Ok(new JObject { ["items"] = matches, ["count"] = matches.Count }));
		});
	}

	/// <summary>
	/// A PNG screenshot of a tab (or of one element in it) written under the temp folder; returns its path.
	/// </summary>
	public static Task<JObject> ScreenshotTabAsync(string window, string element)
	{
		return McpEnvironment.RunOnUiThreadAsync(() =>
		{
			FrameworkElement scope = GetScope(window);
			FrameworkElement target = string.IsNullOrWhiteSpace(element) ? scope : FindElement(scope, element);
			return Task.FromResult(McpEnvelope.Ok(SaveScreenshot(target)));
		});
	}

	/// <summary>
	/// Replaces <paramref name="from"/> with <paramref name="to"/> in the text of a text box (by name or text, in a
	/// tab or the whole window; blank: the focused text box).
	/// </summary>
	public static Task<JObject> ReplaceTextAsync(string from, string to, string element, string window)
	{
		if (string.IsNullOrEmpty(from))
		{
			throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905605612));
		}

		return McpEnvironment.RunOnUiThreadAsync(() =>
		{
			FileOperations.EnsureInitialized();
			TextBox textBox = string.IsNullOrWhiteSpace(element)
				? Keyboard.FocusedElement as TextBox
				: FindElement(GetScope(window), element) as TextBox;
			if (textBox == null)
			{
				throw new CodedException(StringTable.Lookup(-1905537963), StringTable.Lookup(-1905525114) + element + StringTable.Lookup(-1905547971));
			}

			string before = textBox.Text ?? string.Empty;
			int count = 0;
			for (int position = before.IndexOf(from, StringComparison.Ordinal); position >= 0; position = before.IndexOf(from, position + from.Length, StringComparison.Ordinal))
			{
				count++;
			}
			textBox.Text = before.Replace(from, to ?? string.Empty);
			textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
			JObject result = Describe(textBox);
			result["replaced"] = count;
			return Task.FromResult(McpEnvelope.Ok(result));
		});
	}

	/// <summary>
	/// Sets the main window's state: maximized or normal (null leaves it), minimized with
	/// <paramref name="minimize"/>; a window that is not minimized is brought to the front.
	/// </summary>
	public static Task<JObject> SetWindowStateAsync(bool? maximize, bool minimize)
	{
		return McpEnvironment.RunOnUiThreadAsync(() =>
		{
			FileOperations.EnsureInitialized();
			Window window = Application.Current.MainWindow;
			if (minimize)
			{
				window.WindowState = WindowState.Minimized;
			}
			else
			{
				(window.DataContext as TabbedWindowViewModel)?.ShowWindow();
				if (maximize.HasValue)
				{
					window.WindowState = maximize.Value ? WindowState.Maximized : WindowState.Normal;
				}
				FileOperations.SwitchToForegroundWindow();
			}
			return Task.FromResult(McpEnvelope.Ok(DescribeWindow(window)));
		});
	}

	/// <summary>
	/// A PNG screenshot of the whole main window written under the temp folder; returns its path.
	/// </summary>
	public static Task<JObject> ScreenshotWindowAsync()
	{
		return McpEnvironment.RunOnUiThreadAsync(() =>
		{
			FileOperations.EnsureInitialized();
			return Task.FromResult(McpEnvelope.Ok(SaveScreenshot(Application.Current.MainWindow)));
		});
	}

	/// <summary>
	/// The dialog shown over the main window (the topmost), with its elements; with <paramref name="close"/> it is
	/// closed as its close button would (a dialog that prevents closing stays).
	/// </summary>
	public static Task<JObject> GetTopDialogAsync(bool close)
	{
		return McpEnvironment.RunOnUiThreadAsync(async () =>
		{
			FileOperations.EnsureInitialized();
			DialogViewModel dialog = GetDescendants(Application.Current.MainWindow, false).OfType<SubDialogOverlay>()
				.SelectMany(overlay => overlay.Dialogs)
				.LastOrDefault();
			if (dialog == null)
			{
				return McpEnvelope.Ok(new JObject { ["dialog"] = null });
			}

			JObject result = new JObject
			{
				["type"] = dialog.GetType().Name,
				["title"] = dialog.Title
			};
			if (dialog.Control is FrameworkElement view)
			{
				result["elements"] = new JArray(GetDescendants(view, false)
					.Where(e => IsInteractive(e) || (!string.IsNullOrEmpty(e.Name) && GetText(e) != null))
					.Take(100)
					.Select(Describe)
					.ToArray());
			}
			if (close)
			{
				result["closed"] = await dialog.CloseDialog(false);
			}
			return McpEnvelope.Ok(result);
		});
	}

	/// <summary>
	/// Shows the main window (true), hides it to the tray (false), or only reports its state (null).
	/// </summary>
	public static Task<JObject> SetWindowVisibleAsync(bool? visible)
	{
		return McpEnvironment.RunOnUiThreadAsync(() =>
		{
			FileOperations.EnsureInitialized();
			Window window = Application.Current.MainWindow;
			TabbedWindowViewModel viewModel = window.DataContext as TabbedWindowViewModel;
			if (visible == true)
			{
				viewModel?.ShowWindow();
			}
			else if (visible == false)
			{
				viewModel?.HideWindow();
			}
			return Task.FromResult(McpEnvelope.Ok(DescribeWindow(window)));
		});
	}

	/// <summary>
	/// The element that has the keyboard focus and the selected tab.
	/// </summary>
	public static Task<JObject> GetFocusAsync()
	{
		return McpEnvironment.RunOnUiThreadAsync(() =>
		{
			FileOperations.EnsureInitialized();
			DialogViewModel active = FileOperations.GetActiveDialog();
			FrameworkElement focused = Keyboard.FocusedElement as FrameworkElement;
			return Task.FromResult(McpEnvelope.Ok(new JObject
			{
				["focused"] = focused == null ? null : Describe(focused),
				["tab"] = active?.Title,
				["tabType"] = active?.GetType().Name
			}));
		});
	}

	/// <summary>
	/// The entries of the main menu (with their sub-entries); disabled ones only with
	/// <paramref name="includeDisabled"/>.
	/// </summary>
	public static Task<JObject> GetMainMenuAsync(bool includeDisabled)
	{
		return McpEnvironment.RunOnUiThreadAsync(() =>
		{
			FileOperations.EnsureInitialized();
			IEnumerable items = (Application.Current.MainWindow.DataContext as TabbedWindowViewModel)?.MainMenuItems;
			JArray menu = DescribeMenu(items, includeDisabled, 3);
			return Task.FromResult(McpEnvelope.Ok(new JObject { ["items"] = menu, ["count"] = menu.Count }));
		});
	}

	private static JArray BuildTree(FrameworkElement root, int levels, bool includeUnnamed, bool includeHidden)
	{
		JArray nodes = new JArray();
		int count = VisualTreeHelper.GetChildrenCount(root);
		for (int index = 0; index < count; index++)
		{
			AddNode(nodes, VisualTreeHelper.GetChild(root, index), levels, includeUnnamed, includeHidden);
		}
		return nodes;
	}

	private static void AddNode(JArray nodes, DependencyObject current, int levels, bool includeUnnamed, bool includeHidden)
	{
		if (levels <= 0 || nodes.Count > 500)
		{
			return;
		}

		FrameworkElement element = current as FrameworkElement;
		if (element != null && !includeHidden && !element.IsVisible)
		{
			return;
		}

		bool listed = element != null && (includeUnnamed || !string.IsNullOrEmpty(element.Name) || IsInteractive(element) || GetText(element) != null);
		JArray children = listed ? new JArray() : nodes;
		int count = current is Visual ? VisualTreeHelper.GetChildrenCount(current) : 0;
		for (int index = 0; index < count; index++)
		{
			AddNode(children, VisualTreeHelper.GetChild(current, index), listed ? levels - 1 : levels, includeUnnamed, includeHidden);
		}

		if (listed)
		{
			JObject node = new JObject
			{
				["type"] = element.GetType().Name,
				["name"] = string.IsNullOrEmpty(element.Name) ? null : element.Name,
				["text"] = GetText(element)
			};
			if (children.Count > 0)
			{
				node["children"] = children;
			}
			nodes.Add(node);
		}
	}

	private static IEnumerable<FrameworkElement> FindByText(FrameworkElement scope, string text, bool exact)
	{
		return GetDescendants(scope, false).Where(e =>
		{
			string shown = GetText(e);
			if (exact)
			{
				return string.Equals(shown, text, StringComparison.OrdinalIgnoreCase) || string.Equals(e.Name, text, StringComparison.OrdinalIgnoreCase);
			}
			return (shown ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
				|| (e.Name ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
		});
	}

	private static List<KeyValuePair<int, object>> ReadList(string window, string path)
	{
		object value = ReadPath(FindTab(window), path, out object owner, out PropertyInfo property);
		IEnumerable list = value as IEnumerable;
		if (list == null || value is string)
		{
			throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905525114) + path + StringTable.Lookup(-1905547971));
		}
		return list.Cast<object>().Select((item, index) => new KeyValuePair<int, object>(index, item)).ToList();
	}

	/// <summary>
	/// How a list item reads: its Title, Name or DisplayName when it has one, else its text.
	/// </summary>
	private static string ItemText(object item)
	{
		if (item == null)
		{
			return string.Empty;
		}
		if (item is FrameworkElement element)
		{
			return GetText(element) ?? string.Empty;
		}
		foreach (string name in new[] { "Title", "DisplayName", "Name" })
		{
			PropertyInfo property = item.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
			if (property != null && property.PropertyType == typeof(string) && property.GetIndexParameters().Length == 0)
			{
				try
				{
					string text = (string)property.GetValue(item);
					if (!string.IsNullOrEmpty(text))
					{
						return text;
					}
				}
				catch (Exception)
				{
				}
			}
		}
		return item.ToString() ?? string.Empty;
	}

	private static JObject DescribeWindow(Window window)
	{
		return new JObject
		{
			["title"] = window.Title,
			["state"] = window.WindowState.ToString(),
			["visible"] = window.IsVisible,
			["active"] = window.IsActive,
			["width"] = window.ActualWidth,
			["height"] = window.ActualHeight
		};
	}

	private static JArray DescribeMenu(IEnumerable items, bool includeDisabled, int levels)
	{
		JArray result = new JArray();
		if (items == null || levels <= 0)
		{
			return result;
		}
		foreach (object item in items)
		{
			System.Windows.Controls.MenuItem menuItem = item as System.Windows.Controls.MenuItem;
			if (menuItem == null)
			{
				result.Add(new JObject { ["text"] = ItemText(item) });
				continue;
			}
			if (menuItem is NeatView.Misc.MenuItem neatItem && neatItem.IsSeparator)
			{
				continue;
			}
			bool enabled = menuItem.Command == null ? menuItem.IsEnabled : menuItem.Command.CanExecute(menuItem.CommandParameter);
			if (!enabled && !includeDisabled)
			{
				continue;
			}
			JObject entry = new JObject
			{
				["text"] = menuItem.Header as string ?? ItemText(menuItem.Header),
				["enabled"] = enabled
			};
			IEnumerable children = menuItem.ItemsSource ?? (menuItem.Items.Count > 0 ? menuItem.Items : null);
			if (children != null)
			{
				entry["items"] = DescribeMenu(children, includeDisabled, levels - 1);
			}
			result.Add(entry);
		}
		return result;
	}

	private static JObject SaveScreenshot(FrameworkElement target)
	{
		int width = (int)Math.Ceiling(target.ActualWidth);
		int height = (int)Math.Ceiling(target.ActualHeight);
		if (width <= 0 || height <= 0)
		{
			throw new CodedException(StringTable.Lookup(-1905535305), StringTable.Lookup(-1905535417));
		}

		DpiScale dpi = VisualTreeHelper.GetDpi(target);
		RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Ceiling(width * dpi.DpiScaleX), (int)Math.Ceiling(height * dpi.DpiScaleY),
			dpi.PixelsPerInchX, dpi.PixelsPerInchY, PixelFormats.Pbgra32);
		bitmap.Render(target);

		string folder = Path.Combine(Path.GetTempPath(), "DalmeLio", "Screenshots");
		Directory.CreateDirectory(folder);
		string file = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".png");
		PngBitmapEncoder encoder = new PngBitmapEncoder();
		encoder.Frames.Add(BitmapFrame.Create(bitmap));
		using (FileStream stream = File.Create(file))
		{
			encoder.Save(stream);
		}

		return new JObject
		{
			["file"] = file,
			["width"] = bitmap.PixelWidth,
			["height"] = bitmap.PixelHeight,
			["element"] = GetPath(target)
		};
	}
}
