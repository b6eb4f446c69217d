/*
 * Finds the command-line verb classes in the CLI assembly through reflection and turns each one
 * into a CliVerbInfo with its CliArgInfo list. ReadFromInstallDir finds and loads the assembly,
 * then Read collects visible [Verb] types. ReadVerb splits each verb's properties into positional
 * values and options, and the ReadArg overloads fill in each entry. Every help text is first
 * looked up through Loc with a key built from the verb and argument name, and the attribute text
 * is used when that lookup fails. ClassifyKind then picks the input kind from the argument's name
 * and property type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CommandLine;
using DalmeLio.Core.Localization;

namespace DalmeLio.Dialogs.Misc;

/// <summary>
/// Reads DalmeLioCLI.dll verb metadata via reflection: help texts come from [Verb]/[Option]/[Value] attributes,
/// localized with <c>cli:Body.Verb.add.*</c> keys when a translation exists.
/// </summary>
public static class CliVerbReader {

    /// <summary>
    /// Argument keys extend this prefix with the verb name, ".Arg." and the argument name, for
    /// example "cli:Body.Verb.add.upload.Arg.source".
    /// </summary>
    private const string VERB_KEY_PREFIX = "cli:Body.Verb.add.";

    /// <summary>
    /// The comparison is case-insensitive, so "Source" and "SOURCE" are also classified as storage
    /// paths.
    /// </summary>
    private static readonly HashSet<string> ITEM_PATH_ARG_NAMES = new(StringComparer.OrdinalIgnoreCase) {
        "source", "target", "file", "path", "output",
    };

    /// <summary>
    /// Reads the CLI assembly sitting next to the running GUI executable.
    /// </summary>
    public static IReadOnlyList<CliVerbInfo> ReadFromInstallDir() {
        // Any failure while locating or loading the assembly gives an empty list instead of an
        // exception, so callers only have to handle "no verbs".
        try {
            var dir = Path.GetDirectoryName(
                (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);
            if (string.IsNullOrEmpty(dir)) {
                return Array.Empty<CliVerbInfo>();
            }
            var cliPath = Path.Combine(dir, "DalmeLioCLI.dll");
            if (!File.Exists(cliPath)) {
                return Array.Empty<CliVerbInfo>();
            }
            // LoadFrom loads the DLL into the running process, so its types can be inspected with
            // the attribute classes that this code references.
            return Read(Assembly.LoadFrom(cliPath));
        } catch {
            return Array.Empty<CliVerbInfo>();
        }
    }

    /// <summary>
    /// Reads all visible verbs from a CLI assembly, sorted by verb name.
    /// </summary>
    public static IReadOnlyList<CliVerbInfo> Read(Assembly cliAssembly) {
        Type[] types;
        try {
            types = cliAssembly.GetTypes();
        } catch (ReflectionTypeLoadException ex) {
            types = ex.Types.Where(t => t != null).ToArray();
        }

        var result = new List<CliVerbInfo>();
        foreach (var type in types) {
            var verb = type.GetCustomAttribute<VerbAttribute>();
            if (verb is null || verb.Hidden) {
                continue;
            }
            result.Add(ReadVerb(type, verb));
        }
        return result.OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    private static CliVerbInfo ReadVerb(Type type, VerbAttribute verb) {
        var aliases = ReadAliases(verb);
        var args = new List<CliArgInfo>();
        var options = new List<CliArgInfo>();
        foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
            // A property with both [Value] and [Option] is treated only as a positional value.
            if (prop.GetCustomAttribute<ValueAttribute>() is { } value) {
                args.Add(ReadArg(prop, value, verb.Name));
                continue;
            }
            var option = prop.GetCustomAttribute<OptionAttribute>();
            // Hidden options are skipped, while [Value] properties are always kept.
            if (option is not null && !option.Hidden) {
                options.Add(ReadArg(prop, option, verb.Name));
            }
        }
        // Positional values come first, ordered by Index. Options follow in the order reflection
        // returned the properties.
        var allArgs = args.OrderBy(a => a.Index).Concat(options).ToList();
        return new CliVerbInfo {
            Name = verb.Name,
            Aliases = aliases,
            HelpText = Localize(VERB_KEY_PREFIX + verb.Name, verb.HelpText),
            CreatesTargetByName = string.Equals(verb.Name, "upload", StringComparison.OrdinalIgnoreCase),
            Args = allArgs,
        };
    }

    private static CliArgInfo ReadArg(PropertyInfo prop, ValueAttribute value, string verbName) {
        var name = string.IsNullOrEmpty(value.MetaName) ? prop.Name.ToLowerInvariant() : value.MetaName;
        return new CliArgInfo {
            IsOption = false,
            Index = value.Index,
            Name = name,
            Required = value.Required,
            HelpText = Localize(VERB_KEY_PREFIX + verbName + ".Arg." + name, value.HelpText),
            Kind = ClassifyKind(name, prop.PropertyType),
            SkipLocalPc = name.StartsWith("target", StringComparison.OrdinalIgnoreCase),
        };
    }

    private static CliArgInfo ReadArg(PropertyInfo prop, OptionAttribute option, string verbName) {
        var longName = string.IsNullOrEmpty(option.LongName) ? prop.Name.ToLowerInvariant() : option.LongName;
        return new CliArgInfo {
            IsOption = true,
            Name = longName,
            ShortName = option.ShortName,
            LongName = longName,
            Required = option.Required,
            HelpText = Localize(VERB_KEY_PREFIX + verbName + ".Arg." + longName, option.HelpText),
            Kind = IsBool(prop.PropertyType) ? CliArgKind.Flag : ClassifyKind(longName, prop.PropertyType),
        };
    }

    private static string Localize(string key, string fallback) {
        var text = Loc.Get(key);
        // A text wrapped in square brackets, such as "[cli:...]", counts as untranslated, just
        // like an empty one, and the attribute text is used instead.
        if (string.IsNullOrEmpty(text) || (text.Length > 1 && text[0] == '[' && text[text.Length - 1] == ']')) {
            return fallback;
        }
        return text;
    }

    private static CliArgKind ClassifyKind(string name, Type type) {
        // Names are checked before types. For example, an int property named "path" is classed as
        // StoragePath, not Int.
        if (string.Equals(name, "localfile", StringComparison.OrdinalIgnoreCase)) {
            return CliArgKind.LocalFile;
        }
        if (string.Equals(name, "localfolder", StringComparison.OrdinalIgnoreCase)) {
            return CliArgKind.LocalFolder;
        }
        if (ITEM_PATH_ARG_NAMES.Contains(name)) {
            return CliArgKind.StoragePath;
        }
        // Nullable wrappers are removed first, so int? and long? are also classed as Int.
        var actual = Nullable.GetUnderlyingType(type) ?? type;
        if (actual == typeof(int) || actual == typeof(long)) {
            return CliArgKind.Int;
        }
        return CliArgKind.Text;
    }

    private static bool IsBool(Type type) => (Nullable.GetUnderlyingType(type) ?? type) == typeof(bool);

    private static string[] ReadAliases(VerbAttribute verb) {
        try {
            // Aliases are read by property name through reflection. If the attribute type has no
            // such property, or the value is not a string array, the result is an empty array.
            return verb.GetType().GetProperty("Aliases")?.GetValue(verb) as string[] ?? Array.Empty<string>();
        } catch {
            return Array.Empty<string>();
        }
    }
}
