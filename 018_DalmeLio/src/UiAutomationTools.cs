using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using NeatView.Controls;
using NeatView.ViewModels;
using Mcp.Bridge;
using Newtonsoft.Json.Linq;

/// <summary>
/// The automation tools that act on the main window's tabs, elements and view models (enabled only with the MCP
/// automation setting): the window state, the elements of a tab, click, type, keys, and the properties, commands
/// and methods of a tab's view model. A tab is named by index or title (blank = the selected tab).
/// </summary>
internal static class UiAutomationTools
{
    private static WeakReference<IInputElement> _lastFocused = new WeakReference<IInputElement>(null);

    /// <summary>
    /// Remembers the element of the program that last had the keyboard focus, so keys can be sent to it while
    /// another program is in front.
    /// </summary>
    public static void Initialize()
    {
        EventManager.RegisterClassHandler(typeof(UIElement), Keyboard.GotKeyboardFocusEvent,
            new KeyboardFocusChangedEventHandler((sender, e) => _lastFocused = new WeakReference<IInputElement>(e.NewFocus)), true);
    }

    /// <summary>
    /// The main window's state and its tabs; with <paramref name="includeDialogs"/> also the dialogs shown over it.
    /// </summary>
    public static Task<JObject> GetWindowStateAsync(bool includeDialogs)
    {
        return McpEnvironment.RunOnUiThreadAsync(() =>
        {
            FileOperations.EnsureInitialized();
            Window window = Application.Current.MainWindow;
            List<DialogViewModel> tabs = FileOperations.GetDialogs();
            DialogViewModel active = FileOperations.GetActiveDialog();
            JObject result = new JObject
            {
                ["title"] = window.Title,
                ["state"] = window.WindowState.ToString(),
                ["visible"] = window.IsVisible,
                ["active"] = window.IsActive,
                ["tabs"] = new JArray(tabs.Select((tab, index) => new JObject
                {
                    ["index"] = index,
                    ["type"] = tab.GetType().Name,
                    ["title"] = tab.Title,
                    ["active"] = ReferenceEquals(tab, active)
                }).ToArray())
            };
            if (includeDialogs)
            {
                result["dialogs"] = new JArray(VisualAncestorsHelper.GetDescendants(window, false).OfType<SubDialogOverlay>()
                    .SelectMany(overlay => overlay.Dialogs)
                    .Select(dialog => new JObject { ["type"] = dialog.GetType().Name, ["title"] = dialog.Title }).ToArray());
            }
            return Task.FromResult(McpEnvelope.Ok(result));
        });
    }

    /// <summary>
    /// The elements of a tab a user can act on (buttons, fields, lists, menu and list items) and the named ones
    /// that show a text; hidden ones only with <paramref name="includeHidden"/>.
    /// </summary>
    public static Task<JObject> ListElementsAsync(string window, bool includeHidden)
    {
        return McpEnvironment.RunOnUiThreadAsync(() =>
        {
            FrameworkElement scope = VisualAncestorsHelper.GetScope(window);
            JArray items = new JArray(VisualAncestorsHelper.GetDescendants(scope, includeHidden)
                .Where(e => VisualAncestorsHelper.IsInteractive(e) || (!string.IsNullOrEmpty(e.Name) && VisualAncestorsHelper.GetText(e) != null))
                .Take(300)
                .Select(VisualAncestorsHelper.Describe)
                .ToArray());
            return Task.FromResult(McpEnvelope.Ok(new JObject { ["elements"] = items, ["count"] = items.Count }));
        });
    }

    /// <summary>
    /// Clicks the element (in the whole main window, so dialogs over it count): a button is invoked, a check box
    /// toggled, a list, tree or tab item selected.
    /// </summary>
    public static Task<JObject> ClickAsync(string element)
    {
        return McpEnvironment.RunOnUiThreadAsync(() =>
        {
            FrameworkElement target = VisualAncestorsHelper.FindElement(VisualAncestorsHelper.GetScope(null), element);
            if (!target.IsEnabled)
            {
                throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905525114) + element + StringTable.Lookup(-1905547971));
            }
            Click(target);
            return Task.FromResult(McpEnvelope.Ok(VisualAncestorsHelper.Describe(target)));
        });
    }

    /// <summary>
    /// Reads a property of the tab's view model by its dotted path.
    /// </summary>
    public static Task<JObject> GetPropertyAsync(string window, string path)
    {
        return McpEnvironment.RunOnUiThreadAsync(() =>
        {
            DialogViewModel tab = VisualAncestorsHelper.FindTab(window);
            object value = VisualAncestorsHelper.ReadPath(tab, path, out object owner, out PropertyInfo property);
            return Task.FromResult(McpEnvelope.Ok(new JObject
            {
                ["path"] = path,
                ["type"] = value?.GetType().Name ?? property?.PropertyType.Name,
                ["value"] = VisualAncestorsHelper.ToJson(value)
            }));
        });
    }

    /// <summary>
    /// Sets a property of the tab's view model (its dotted path) to the value, converted to the property's type.
    /// </summary>
    public static Task<JObject> SetPropertyAsync(string window, string path, JToken value)
    {
        return McpEnvironment.RunOnUiThreadAsync(() =>
        {
            DialogViewModel tab = VisualAncestorsHelper.FindTab(window);
            VisualAncestorsHelper.ReadPath(tab, path, out object owner, out PropertyInfo property);
            if (property == null || owner == null || !property.CanWrite || property.SetMethod == null || !property.SetMethod.IsPublic)
            {
                throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905525114) + path + StringTable.Lookup(-1905547971));
            }
            property.SetValue(owner, VisualAncestorsHelper.FromJson(value, property.PropertyType));
            return Task.FromResult(McpEnvelope.Ok(new JObject
            {
                ["path"] = path,
                ["value"] = VisualAncestorsHelper.ToJson(property.GetValue(owner))
            }));
        });
    }

    /// <summary>
    /// Runs a command (an ICommand property, by its dotted path) of the tab's view model with the parameter.
    /// </summary>
    public static Task<JObject> RunCommandAsync(string window, string command, JToken parameter)
    {
        return McpEnvironment.RunOnUiThreadAsync(() =>
        {
            DialogViewModel tab = VisualAncestorsHelper.FindTab(window);
            ICommand target = VisualAncestorsHelper.ReadPath(tab, command, out object owner, out PropertyInfo property) as ICommand;
            if (target == null)
            {
                throw new CodedException(StringTable.Lookup(-1905537963), StringTable.Lookup(-1905525114) + command + StringTable.Lookup(-1905547971));
            }
            object argument = parameter == null || parameter.Type == JTokenType.Null ? null : parameter.ToObject<object>();
            if (!target.CanExecute(argument))
            {
                throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905525114) + command + StringTable.Lookup(-1905547971));
            }
            target.Execute(argument);
            return Task.FromResult(McpEnvelope.Ok(new JObject { ["command"] = command, ["executed"] = true }));
        });
    }

    /// <summary>
    /// Calls a public method of the tab's view model (or of an object on its dotted path: "Navigation.Refresh")
    /// with the arguments (an array, or one value), waiting up to <paramref name="timeoutMs"/> (30 s by default)
    /// for a returned task.
    /// </summary>
    public static async Task<JObject> CallMethodAsync(string window, string path, JToken arguments, int timeoutMs)
    {
        Task<object> call = await McpEnvironment.RunOnUiThreadAsync(() =>
        {
            DialogViewModel tab = VisualAncestorsHelper.FindTab(window);
            string trimmed = (path ?? string.Empty).Trim();
            int dot = trimmed.LastIndexOf('.');
            object owner = dot < 0 ? tab : VisualAncestorsHelper.ReadPath(tab, trimmed.Substring(0, dot), out object unusedOwner, out PropertyInfo unusedProperty);
            string methodName = dot < 0 ? trimmed : trimmed.Substring(dot + 1);
            if (owner == null || string.IsNullOrEmpty(methodName))
            {
                throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905525114) + path + StringTable.Lookup(-1905547971));
            }

            JArray values = arguments as JArray ?? (arguments == null || arguments.Type == JTokenType.Null ? new JArray() : new JArray(arguments));
            MethodInfo method = owner.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => string.Equals(m.Name, methodName, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == values.Count);
            if (method == null)
            {
                throw new CodedException(StringTable.Lookup(-1905537963), StringTable.Lookup(-1905525114) + path + StringTable.Lookup(-1905547971));
            }

            ParameterInfo[] parameters = method.GetParameters();
            object[] converted = parameters.Select((parameter, index) => VisualAncestorsHelper.FromJson(values[index], parameter.ParameterType)).ToArray();
            object returned = method.Invoke(owner, converted);
            return Task.FromResult(AwaitResult(returned));
        });

        TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMs > 0 ? timeoutMs : 30000);
        if (await Task.WhenAny(call, Task.Delay(timeout)) != call)
        {
            return McpEnvelope.Fail(StringTable.Lookup(-1905562033), path + StringTable.Lookup(-1905562019) + ((int)timeout.TotalSeconds).ToString() + StringTable.Lookup(-1905561997));
        }
        object result = await call;
        return McpEnvelope.Ok(new JObject { ["path"] = path, ["result"] = await McpEnvironment.RunOnUiThreadAsync(() => Task.FromResult(VisualAncestorsHelper.ToJson(result))) });
    }

    /// <summary>
    /// Puts the text into a text box, password box or editable combo box (after its text with
    /// <paramref name="append"/>).
    /// </summary>
    public static Task<JObject> TypeTextAsync(string element, string text, bool append)
    {
        return McpEnvironment.RunOnUiThreadAsync(() =>
        {
            FrameworkElement target = VisualAncestorsHelper.FindElement(VisualAncestorsHelper.GetScope(null), element);
            switch (target)
            {
                case TextBox textBox:
                    textBox.Text = append ? textBox.Text + text : text;
                    textBox.CaretIndex = textBox.Text.Length;
                    textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                    break;
                case PasswordBox passwordBox:
                    passwordBox.Password = append ? passwordBox.Password + text : text;
                    break;
                case ComboBox comboBox when comboBox.IsEditable:
                    comboBox.Text = append ? comboBox.Text + text : text;
                    break;
                default:
                    throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905525114) + element + StringTable.Lookup(-1905547971));
            }
            target.Focus();
            return Task.FromResult(McpEnvelope.Ok(VisualAncestorsHelper.Describe(target)));
        });
    }

    /// <summary>
    /// Presses a key or a key gesture ("F5", "Ctrl+F") <paramref name="count"/> times on the focused element: a
    /// gesture bound to a command there (or on its parents or the window) runs the command; a plain key is sent
    /// as key-down and key-up events.
    /// </summary>
    public static Task<JObject> PressKeyAsync(string key, int count)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905605612));
        }

        return McpEnvironment.RunOnUiThreadAsync(() =>
        {
            FileOperations.EnsureInitialized();
            KeyValuePair<Key, ModifierKeys> gesture = ParseGesture(key);
            IInputElement focused = Keyboard.FocusedElement;
            if (focused == null)
            {
                _lastFocused.TryGetTarget(out focused);
            }
            UIElement target = focused as UIElement ?? Application.Current.MainWindow;

            bool viaCommand = false;
            for (int index = 0; index < Math.Max(1, count); index++)
            {
                viaCommand = ExecuteBinding(target, gesture) || (gesture.Value == ModifierKeys.None && SendKey(target, gesture.Key));
            }
            return Task.FromResult(McpEnvelope.Ok(new JObject
            {
                ["key"] = key,
                ["count"] = Math.Max(1, count),
                ["target"] = (target as FrameworkElement) == null ? target.GetType().Name : VisualAncestorsHelper.GetPath((FrameworkElement)target),
                ["handled"] = viaCommand
            }));
        });
    }

    /// <summary>
    /// The key gestures of a tab (its view's input bindings) and of the main window, with their commands.
    /// </summary>
    public static Task<JObject> ListKeyGesturesAsync(string window)
    {
        return McpEnvironment.RunOnUiThreadAsync(() =>
        {
            FrameworkElement scope = VisualAncestorsHelper.GetScope(window);
            JArray bindings = new JArray();
            foreach (UIElement element in new UIElement[] { scope, Application.Current.MainWindow }.Distinct())
            {
                foreach (InputBinding binding in element.InputBindings)
                {
                    KeyGesture gesture = binding.Gesture as KeyGesture;
                    if (gesture == null)
                    {
                        continue;
                    }
                    bindings.Add(new JObject
                    {
                        ["gesture"] = gesture.GetDisplayStringForCulture(System.Globalization.CultureInfo.InvariantCulture) is string text && text.Length > 0
                            ? text
                            : (gesture.Modifiers == ModifierKeys.None ? gesture.Key.ToString() : gesture.Modifiers + "+" + gesture.Key),
                        ["command"] = binding.Command?.GetType().Name,
                        ["scope"] = ReferenceEquals(element, Application.Current.MainWindow) ? "window" : "tab"
                    });
                }
            }
            return Task.FromResult(McpEnvelope.Ok(new JObject { ["bindings"] = bindings, ["count"] = bindings.Count }));
        });
    }

    /// <summary>
    /// Waits until the program's UI has nothing left to do, then <paramref name="milliseconds"/> more; returns the
    /// selected tab.
    /// </summary>
    public static async Task<JObject> WaitForIdleAsync(int milliseconds)
    {
        Dispatcher dispatcher = Application.Current?.Dispatcher;
        if (dispatcher != null)
        {
            await dispatcher.InvokeAsync(() => { }, DispatcherPriority.ApplicationIdle);
        }
        if (milliseconds > 0)
        {
            await Task.Delay(Math.Min(milliseconds, 60000));
        }
        return await McpEnvironment.RunOnUiThreadAsync(() =>
        {
            DialogViewModel active = FileOperations.GetActiveDialog();
            return Task.FromResult(McpEnvelope.Ok(new JObject
            {
                ["idle"] = true,
                ["title"] = active?.Title,
                ["type"] = active?.GetType().Name
            }));
        });
    }

    /// <summary>
    /// What a called method gave: a task is awaited (its result read when it has one), anything else is the result.
    /// </summary>
    private static async Task<object> AwaitResult(object returned)
    {
        if (!(returned is Task task))
        {
            return returned;
        }
        await task;
        PropertyInfo result = task.GetType().GetProperty("Result");
        object value = result?.GetValue(task);
        // A plain Task surfaces as Task<VoidTaskResult>; its result is no value.
        return value != null && value.GetType().Name == "VoidTaskResult" ? null : value;
    }

    /// <summary>
    /// Clicks through the element's automation peer (as UI automation does): invoke, else toggle, else select,
    /// else expand or collapse; an element with none of these gets the focus and a left click.
    /// </summary>
    private static void Click(FrameworkElement target)
    {
        AutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(target);
        if (peer?.GetPattern(PatternInterface.Invoke) is IInvokeProvider invoke)
        {
            invoke.Invoke();
        }
        else if (peer?.GetPattern(PatternInterface.Toggle) is IToggleProvider toggle)
        {
            toggle.Toggle();
        }
        else if (peer?.GetPattern(PatternInterface.SelectionItem) is ISelectionItemProvider selection)
        {
            selection.Select();
            target.Focus();
        }
        else if (peer?.GetPattern(PatternInterface.ExpandCollapse) is IExpandCollapseProvider expand)
        {
            if (expand.ExpandCollapseState == System.Windows.Automation.ExpandCollapseState.Collapsed)
                expand.Expand();
            else
                expand.Collapse();
        }
        else
        {
            target.Focus();
            target.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Left) { RoutedEvent = UIElement.MouseLeftButtonDownEvent });
            target.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Left) { RoutedEvent = UIElement.MouseLeftButtonUpEvent });
        }
    }

    /// <summary>
    /// "F5", "Enter", "Ctrl+Shift+N": the last part is the key, the others are modifiers.
    /// </summary>
    private static KeyValuePair<Key, ModifierKeys> ParseGesture(string key)
    {
        try
        {
            string[] parts = key.Trim().Split('+').Select(part => part.Trim()).Where(part => part.Length > 0).ToArray();
            Key parsedKey = (Key)new KeyConverter().ConvertFromInvariantString(parts[parts.Length - 1]);
            ModifierKeys modifiers = ModifierKeys.None;
            foreach (string part in parts.Take(parts.Length - 1))
            {
                string name = string.Equals(part, "Ctrl", StringComparison.OrdinalIgnoreCase) ? "Control" : part;
                modifiers |= (ModifierKeys)new ModifierKeysConverter().ConvertFromInvariantString(name);
            }
            return new KeyValuePair<Key, ModifierKeys>(parsedKey, modifiers);
        }
        catch (Exception)
        {
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905525114) + key + StringTable.Lookup(-1905547971));
        }
    }

    private static bool ExecuteBinding(UIElement target, KeyValuePair<Key, ModifierKeys> gesture)
    {
        Key key = gesture.Key;
        ModifierKeys modifiers = gesture.Value;
        IEnumerable<UIElement> chain = new[] { target }
            .Concat((target as FrameworkElement)?.GetParents() ?? Enumerable.Empty<FrameworkElement>())
            .Concat(new UIElement[] { Application.Current.MainWindow });
        foreach (UIElement element in chain.Where(e => e != null))
        {
            foreach (InputBinding binding in element.InputBindings)
            {
                if (binding.Gesture is KeyGesture bound && bound.Key == key && bound.Modifiers == modifiers
                    && binding.Command != null && binding.Command.CanExecute(binding.CommandParameter))
                {
                    binding.Command.Execute(binding.CommandParameter);
                    return true;
                }
            }
        }
        return false;
    }

    private static bool SendKey(UIElement target, Key key)
    {
        PresentationSource source = PresentationSource.FromVisual(target) ?? PresentationSource.FromVisual(Application.Current.MainWindow);
        if (source == null)
        {
            return false;
        }
        KeyEventArgs previewDown = new KeyEventArgs(Keyboard.PrimaryDevice, source, Environment.TickCount, key) { RoutedEvent = Keyboard.PreviewKeyDownEvent };
        target.RaiseEvent(previewDown);
        bool handled = previewDown.Handled;
        if (!handled)
        {
            KeyEventArgs down = new KeyEventArgs(Keyboard.PrimaryDevice, source, Environment.TickCount, key) { RoutedEvent = Keyboard.KeyDownEvent };
            target.RaiseEvent(down);
            handled = down.Handled;
        }
        target.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, source, Environment.TickCount, key) { RoutedEvent = Keyboard.PreviewKeyUpEvent });
        target.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, source, Environment.TickCount, key) { RoutedEvent = Keyboard.KeyUpEvent });
        return handled;
    }
}
