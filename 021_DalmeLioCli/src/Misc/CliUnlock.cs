/*
 * When AppVault is locked, reads the password from the keyboard without echo and tries it up to
 * three times. A redirected input and three wrong tries both end in a CliException with exit code
 * 2.
 */
using System;
using System.Text;
using DalmeLio.Core.Security;

namespace DalmeLio.Cli.Misc
{
    /// <summary>
    /// When the app lock is set, the CLI asks for its password on the terminal (three tries)
    /// before any stored secret is read.
    /// </summary>
    public static class CliUnlock
    {
        public static void EnsureUnlocked()
        {
            if (!AppVault.IsLocked)
                return;
            // Console.ReadKey cannot read from redirected input, so the command fails at once
            // rather than taking the password from a pipe.
            if (Console.IsInputRedirected)
                throw new CliException(2, "DalmeLio is locked with an app-lock password; run the command in a terminal to enter it.");

            for (var attempt = 0; attempt < 3; attempt++)
            {
                Console.Error.Write("App-lock password: ");
                if (AppVault.TryUnlock(ReadHidden()))
                    return;
                // Each wrong try prints an error; after the third, the loop ends and the vault
                // stays locked.
                CliOutput.Error("wrong password");
            }
            throw new CliException(2, "DalmeLio stays locked.");
        }

        private static string ReadHidden()
        {
            var password = new StringBuilder();
            while (true)
            {
                // Intercepting hides the typed key. Backspace removes the last character, and any
                // other key is appended as its KeyChar.
                var key = Console.ReadKey(intercept: true);
                if (key.Key == ConsoleKey.Enter)
                    break;
                if (key.Key == ConsoleKey.Backspace)
                {
                    if (password.Length > 0) password.Length--;
                    continue;
                }
                password.Append(key.KeyChar);
            }
            // Ends the prompt line on stderr, because the intercepted Enter key was not echoed.
            Console.Error.WriteLine();
            return password.ToString();
        }
    }
}
