/// <summary>
/// Matches a whole string against a wildcard, ignoring case: the constructor builds an anchored
/// regular expression once and IsMatch reuses it.
/// </summary>
internal sealed class WildcardMatcher
{
    private readonly System.Text.RegularExpressions.Regex _pattern;

    public WildcardMatcher(string wildcard)
    {
        global::System.Text.StringBuilder regex = new global::System.Text.StringBuilder("^");
        string pattern = wildcard ?? string.Empty;
        for (int i = 0; i < pattern.Length; i++)
        {
            char ch = pattern[i];
            // * becomes any run of characters and ? exactly one; every other character is escaped,
            // so "a.b" matches only a literal dot.
            if (ch == '*')
                regex.Append(".*");
            else if (ch == '?')
                regex.Append('.');
            else
                regex.Append(global::System.Text.RegularExpressions.Regex.Escape(ch.ToString()));
        }
        regex.Append('$');
        _pattern = new global::System.Text.RegularExpressions.Regex(regex.ToString(), global::System.Text.RegularExpressions.RegexOptions.IgnoreCase | global::System.Text.RegularExpressions.RegexOptions.CultureInvariant);
    }

    public bool IsMatch(string value)
    {
        // A null value never matches; a null wildcard builds "^$" and matches only the empty
        // string.
        return value != null && _pattern.IsMatch(value);
    }
}
