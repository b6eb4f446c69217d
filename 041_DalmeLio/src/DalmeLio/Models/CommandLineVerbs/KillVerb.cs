/*
 * Declares the hidden "kill" verb, which adds no options of its own.
 */
using CommandLine;
using DalmeLio.Core.Models;

namespace DalmeLio.Models.CommandLineVerbs
{
    [Verb("kill", Hidden = true, HelpText = "Kill all instances of DalmeLio")]
    public class KillVerb : LaunchVerb
    {
    }
}
