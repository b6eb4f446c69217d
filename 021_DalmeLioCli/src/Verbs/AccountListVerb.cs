/*
 * Implements the accounts verb, printing each loaded storage account's ID, title and provider name
 * either as JSON objects or as a three-column table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommandLine;
using DalmeLio.Core.Base;
using DalmeLio.Cli.Misc;

namespace DalmeLio.Cli.Verbs
{
    [Verb("accounts", HelpText = "List configured storage accounts.")]
    public class AccountListVerb : IVerb
    {
        public async Task<int> Execute()
        {
            var accounts = AccountsProvider.Instance.Accounts;

            if (CliOutput.Json)
            {
                CliOutput.WriteJson(accounts.Select(a => new CliAccountJson
                {
                    Id = a.ID, Name = a.Title, Type = a.ProviderDisplayName
                }));
                // Execute has no real awaits, so awaiting a completed task only satisfies the
                // async signature; both branches exit with 0.
                await Task.CompletedTask; return 0;
            }

            var table = new CliTable("ID", "NAME", "TYPE");
            foreach (var a in accounts)
                table.AddRow(a.ID.ToString(), a.Title, a.ProviderDisplayName);
            table.Render();

            await Task.CompletedTask;
            return 0;
        }
    }
}
