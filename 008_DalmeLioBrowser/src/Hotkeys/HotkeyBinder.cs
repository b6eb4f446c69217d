using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace DalmeLio.Browser.Hotkeys
{
	/// <summary>
	/// Keeps an element's InputBindings in sync with <see cref="HotkeyMap"/> for a
	/// fixed set of action-id -> command registrations.
	/// </summary>
	public sealed class HotkeyBinder : IDisposable
	{
		private readonly UIElement _element;
		private readonly Dictionary<string, (ICommand command, object parameter)> _registrations
			= new Dictionary<string, (ICommand command, object parameter)>();
		private bool _disposed;

		public HotkeyBinder(UIElement element)
		{
			_element = element;
			// The static event holds this binder, and so the element, until Dispose runs.
			HotkeyMap.Changed += OnMapChanged;
		}

		/// <summary>
		/// Registers a command for an action id. Null commands are silently
		/// ignored so callers can register optimistically.
		/// </summary>
		public HotkeyBinder Add(string actionId, ICommand command, object parameter = null)
		{
			if (command != null)
			{
				// A later Add for the same id replaces the earlier command.
				_registrations[actionId] = (command, parameter);
			}
			return this;
		}

		/// <summary>
		/// Re-reads the current map and rebuilds the element's bindings.
		/// </summary>
		public void Apply()
		{
			if (_disposed)
			{
				return;
			}

			var bindings = _element.InputBindings;
			// Only this binder's GestureBinding items are removed, so bindings from markup or
			// other code stay.
			foreach (var existing in bindings.OfType<GestureBinding>().ToList())
			{
				bindings.Remove(existing);
			}

			foreach (var registration in _registrations)
			{
				// Each gesture of an action gets its own binding; an action with no gestures gets
				// none.
				foreach (var gesture in HotkeyMap.GetGestures(registration.Key))
				{
					bindings.Add(new GestureBinding(registration.Value.command, gesture)
					{
						CommandParameter = registration.Value.parameter
					});
				}
			}
		}

		private void OnMapChanged(object sender, EventArgs e)
		{
			if (_element.Dispatcher.CheckAccess())
			{
				Apply();
			}
			else
			{
				// Map changes from another thread are marshalled to the element's dispatcher,
				// since InputBindings belong to the UI thread.
				_element.Dispatcher.BeginInvoke((Action)Apply);
			}
		}

		public void Dispose()
		{
			if (_disposed)
			{
				return;
			}
			_disposed = true;
			// Existing bindings stay on the element after disposal; only future map changes are
			// ignored.
			HotkeyMap.Changed -= OnMapChanged;
		}

		/// <summary>
		/// InputBinding subclass so element rebuilds (<see cref="Apply"/>) can
		/// cleanly remove only the bindings it created.
		/// </summary>
		private sealed class GestureBinding : InputBinding
		{
			public GestureBinding(ICommand command, HotkeyGesture gesture)
				: base(command, gesture)
			{
			}
		}
	}
}
