/*
 * Lets CLI work react to Ctrl-C. Install hooks Console.CancelKeyPress once. Register adds a cancel
 * action to a shared list and returns a handle whose Dispose takes it out again. Every access to
 * that list takes its lock.
 */
using System;
using System.Collections.Generic;

namespace DalmeLio.Cli.Misc
{
    /// <summary>
    /// Ctrl-C runs the registered cancel actions instead of killing the process; a second Ctrl-C
    /// with nothing registered ends it as usual.
    /// </summary>
    public static class CliCancellation
    {
        private static readonly List<Action> Actions = new List<Action>();
        private static bool _installed;

        public static void Install()
        {
            if (_installed) return;
            _installed = true;
            Console.CancelKeyPress += (s, e) =>
            {
                Action[] actions;
                // The handler loops over a copy, so an action that disposes its own registration
                // does not change the list being looped over.
                lock (Actions) actions = Actions.ToArray();
                // With nothing registered, e.Cancel stays false and Ctrl-C ends the process as
                // usual.
                if (actions.Length == 0) return;
                e.Cancel = true;
                foreach (var action in actions) action();
            };
        }

        /// <summary>
        /// Registering the same action twice adds it twice, and each Dispose removes one
        /// occurrence.
        /// </summary>
        public static IDisposable Register(Action cancel)
        {
            lock (Actions) Actions.Add(cancel);
            return new Registration(cancel);
        }

        private sealed class Registration : IDisposable
        {
            private readonly Action _cancel;

            public Registration(Action cancel) => _cancel = cancel;

            public void Dispose()
            {
                lock (Actions) Actions.Remove(_cancel);
            }
        }
    }
}
