using System.Text;

public static partial class UpdateChecker
{
    /// <summary>
    /// Quotes one command-line argument so the started process reads it back unchanged: arguments
    /// with spaces or quotes are wrapped in quotes, with inner quotes and the backslashes before them
    /// escaped (the Windows command-line rules).
    /// </summary>
    private static string EscapeArgument(string argument)
    {
        if (string.IsNullOrEmpty(argument))
            return "\"\"";

        if (argument.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
            return argument;

        var result = new StringBuilder("\"");
        int backslashes = 0;
        foreach (char c in argument)
        {
            if (c == '\\')
            {
                backslashes++;
                continue;
            }

            if (c == '"')
            {
                result.Append('\\', backslashes * 2 + 1);
            }
            else
            {
                result.Append('\\', backslashes);
            }

            backslashes = 0;
            result.Append(c);
        }

        result.Append('\\', backslashes * 2);
        result.Append('"');
        return result.ToString();
    }
}
