/*
 * Holds several small app services. One launch handler kills the other processes with the app's
 * name and shuts down, and error text is pulled from aggregate, UI and HTTP exceptions. Localized
 * lookups are wrapped so a marker translation becomes null. TabFocusHelper watches a tabbed
 * window's keyboard focus and, once per dispatcher pass, moves focus from the bare window to an
 * unlock dialog or the selected tab's content. McpProxyLauncher reads command-line flags and
 * starts a stdio MCP proxy with a data directory chosen for dev or normal runs.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DalmeLio.Browser.Browser;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Security;
using DalmeLio.Core.Services;
using DalmeLio.Models;
using DalmeLio.Properties;
using Mcp.Bridge;
using NeatView.Controls;
using NeatView.Controls.TabsControl;
using NeatView.Misc;
using NeatView.ViewModels;
using NeatView.Views;
using RalroRel;

#nullable enable
public static partial class ScreenshotToolHelper
{
	public static void ResetScreenshotSettings(ISettingsService? settingsService)
	{
		// A null service is a no-op; otherwise its SettingsScreenshotTool settings go to the
		// overload taking that type.
		if (settingsService == null)
		{
			return;
		}
		ResetScreenshotSettings(settingsService.GetSettings<SettingsScreenshotTool>());
	}
}
public sealed class KillLaunchHandler : LaunchHandler
{
	public override void Execute(LaunchVerb trigger)
	{
		// Every process named Resources._5 is killed except this one, compared by id, so this
		// instance lives until ShutdownApplication runs.
		Process[] processesByName = Process.GetProcessesByName(Resources._5);
		for (int i = 0; i < processesByName.Length; i++)
		{
			Process process = processesByName[i];
			if (process.Id != Process.GetCurrentProcess().Id)
			{
				process.Kill();
			}
		}
		LaunchHandler.ShutdownApplication();
	}
}
public sealed class ErrorMessageService : IErrorMessageService
{
	public IErrorReportService? ErrorReportService { get; set; }

	public async Task SendLatestLog(string message)
	{
		await ErrorReportService!.SendLatestLog(message);
	}

	public string? GetFriendlyText(Exception ex)
	{
		// Order of preference: the first inner message of an AggregateException (null if none), a
		// UiException's message, then for HTTP errors the Description parsed from the JSON body.
		// An empty body gives ex.Message, a parse exception gives the raw body, and a null or
		// empty Description falls back to ex.Message.
		if (ex is AggregateException aggregateException)
		{
			return aggregateException.InnerExceptions.FirstOrDefault()?.Message;
		}
		if (ex is UiException)
		{
			return ex.Message;
		}
		string? friendlyText = null;
		if (ex is HttpRequestExceptionEx httpRequestExceptionEx)
		{
			if (string.IsNullOrEmpty(httpRequestExceptionEx.Content))
			{
				return ex.Message;
			}
			try
			{
				friendlyText = httpRequestExceptionEx.Content.ParseJsonObject<RequestError>()?.Description;
			}
			catch
			{
				friendlyText = httpRequestExceptionEx.Content;
			}
		}
		if (!string.IsNullOrEmpty(friendlyText))
		{
			return friendlyText;
		}
		return ex.Message;
	}
}
public static class TabFocusHelper
{
	/// <summary>
	/// Shared by every subscribed window: while a check is queued, later focus events are dropped,
	/// so a burst of GotKeyboardFocus events yields one check.
	/// </summary>
	private static bool _isFocusHandling;

	public static void SubscribeFocus(TabbedWindow window)
	{
		((UIElement)window).GotKeyboardFocus += delegate
		{
			ScheduleFocusCheck(window);
		};
	}

	private static void ScheduleFocusCheck(TabbedWindow window)
	{
		if (!_isFocusHandling)
		{
			_isFocusHandling = true;
			((DispatcherObject)window).Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)delegate
			{
				// Cleared before the check so that focus moves made by the check itself can queue
				// a new one.
				_isFocusHandling = false;
				CheckFocusTransition(window);
			});
		}
	}

	private static void CheckFocusTransition(TabbedWindow window)
	{
		// Acts only when the active window itself holds keyboard focus, not a child. A locked
		// vault comes first, a visible sub-dialog overlay blocks focusing the tab, and errors
		// while focusing are swallowed.
		if (((Window)window).IsActive && Keyboard.FocusedElement == window)
		{
			if (AppVault.IsLocked)
			{
				FindUnlockDialog(window)?.QueueFocus();
			}
			else if (!HasSubDialog(window))
			{
				ChromeTabControl? tabControl = (window.DataContext as TabbedWindowViewModel)?.TabControl;
				if ((tabControl != null) && (tabControl.SelectedItem is ChromeTabItem content))
				{
					try
					{
						if (content.DataContext is BrowserViewModel browserViewModel)
						{
							browserViewModel.Window.FocusContent();
						}
						else if (content.Content is DependencyObject view)
						{
							FocusContent(view);
						}
					}
					catch (Exception)
					{
					}
				}
			}
		}
	}

	/// <summary>
	/// Focuses the selected item's container if it is visible and accepts focus; with no selection,
	/// no container or a failed Focus, the selector itself gets focus.
	/// </summary>
	private static void FocusContent(DependencyObject view)
	{
		Selector? selector = FindSelector(view);
		if (selector != null)
		{
			object selectedItem = selector.SelectedItem;
			if (selectedItem != null)
			{
				DependencyObject container = selector.ItemContainerGenerator.ContainerFromItem(selectedItem) as DependencyObject;
				if (container is UIElement element && element.IsVisible && element.Focus())
				{
					return;
				}
			}
			selector.Focus();
		}
	}

	private static Views.UnlockAppDialog? FindUnlockDialog(DependencyObject parent)
	{
		if (parent is Views.UnlockAppDialog result)
		{
			return result;
		}
		int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
		for (int i = 0; i < childrenCount; i++)
		{
			DependencyObject child = VisualTreeHelper.GetChild(parent, i);
			Views.UnlockAppDialog? dialog = FindUnlockDialog(child);
			if (dialog != null)
			{
				return dialog;
			}
		}
		return null;
	}

	/// <summary>
	/// Depth-first pre-order search returning the first visible Selector with at least one item;
	/// ComboBoxes are skipped but their children are still searched.
	/// </summary>
	private static Selector? FindSelector(DependencyObject parent)
	{
		Selector? result = parent as Selector;
		if (result != null && !(parent is ComboBox) && result.IsVisible && result.Items.Count > 0)
		{
			return result;
		}
		int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
		for (int i = 0; i < childrenCount; i++)
		{
			DependencyObject child = VisualTreeHelper.GetChild(parent, i);
			Selector? selector = FindSelector(child);
			if (selector != null)
			{
				return selector;
			}
		}
		return null;
	}

	private static bool HasSubDialog(DependencyObject parent)
	{
		if (parent is SubDialogOverlay subDialogOverlay && subDialogOverlay.IsBackgroundBorderVisible)
		{
			return true;
		}
		int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
		for (int i = 0; i < childrenCount; i++)
		{
			DependencyObject child = VisualTreeHelper.GetChild(parent, i);
			if (HasSubDialog(child))
			{
				return true;
			}
		}
		return false;
	}
}
internal static class McpProxyLauncher
{
	public static bool HasDataDirFlag(string[]? args)
	{
		return args != null && (Enumerable.Contains(args, "--mcp") || Enumerable.Contains(args, "--dev-mcp"));
	}

	public static Task RunMcpProxyAsync(string[]? args)
	{
		// Dev mode accepts --dev-mcp or --mcp-dev and adds Resources._1 as launch arguments; with
		// no entry assembly version, Resources._4 is used as AppVersion.
		bool dev = args != null && (Enumerable.Contains(args, "--dev-mcp") || Enumerable.Contains(args, "--mcp-dev"));
		Assembly entryAssembly = Assembly.GetEntryAssembly();
		return McpStdioProxy.Run(new McpStdioProxy.ProxyOptions
		{
			DataDir = GetDataDir(dev),
			ExecutablePath = entryAssembly?.Location,
			AppVersion = ((entryAssembly?.GetName().Version != null) ? entryAssembly.GetName().Version?.ToString() : Resources._4),
			LaunchArguments = (dev ? Resources._1 : string.Empty),
			ServerName = Resources._3,
			ToolsFallback = () => AppMcpToolsSchema.FromKnownSchema()
		});
	}

	private static string GetDataDir(bool dev)
	{
		// In dev mode a trailing Resources._6 is cut at its first occurrence, then the path goes
		// up two levels and gets Resources._7, e.g. \a\b\c gives \a plus Resources._7. With no
		// parent left, or outside dev mode, Resources._2 under LocalApplicationData is used.
		if (dev)
		{
			string currentDirectory = Directory.GetCurrentDirectory();
			if (currentDirectory.EndsWith(Resources._6))
			{
				currentDirectory = currentDirectory.Substring(0, currentDirectory.IndexOf(Resources._6, StringComparison.Ordinal));
			}
			string directoryName = Path.GetDirectoryName(Path.GetDirectoryName(currentDirectory));
			if (!string.IsNullOrEmpty(directoryName))
			{
				return Path.Combine(directoryName, Resources._7);
			}
		}
		return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Resources._2);
	}
}
internal sealed class LocalizationProvider : ILocalizationProvider, INotifyPropertyChanged
{
	private readonly DalmeLio.Core.Localization.ILocalizationService _localization;

	public event PropertyChangedEventHandler? PropertyChanged;

	public string? this[string key]
	{
		get
		{
			// A translation equal to the key wrapped between Resources._9 and Resources._7_0 is
			// returned as null.
			string translation = _localization[key];
			if (translation != Resources._9 + key + Resources._7_0)
			{
				return translation;
			}
			return null;
		}
	}

	public LocalizationProvider(DalmeLio.Core.Localization.ILocalizationService localization)
	{
		_localization = localization;
		// Re-raises the service's PropertyChanged with this provider as sender, so bindings on the
		// provider refresh too.
		_localization.PropertyChanged += delegate (object? sender, PropertyChangedEventArgs args)
		{
			this.PropertyChanged?.Invoke(this, args);
		};
	}
}
