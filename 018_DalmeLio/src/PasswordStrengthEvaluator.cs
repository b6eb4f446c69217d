using System.Linq;
using DalmeLio.Core.Localization;

/// <summary>
/// Rates an app-lock password for the set/change password dialogs: one point each for a length of
/// at least 8, a digit, and a character that is neither a letter nor a digit; 3 points are Strong,
/// 2 Fair, fewer Weak.
/// </summary>
internal static class PasswordStrengthEvaluator
{
    public static SignalStrength GetStrength(string password)
    {
        if (string.IsNullOrEmpty(password))
            return SignalStrength.Weak;

        int score = (password.Length >= 8 ? 1 : 0)
                    + (password.Any(char.IsDigit) ? 1 : 0)
                    + (password.Any(c => !char.IsLetterOrDigit(c)) ? 1 : 0);

        if (score >= 3)
            return SignalStrength.Strong;
        return score == 2 ? SignalStrength.Fair : SignalStrength.Weak;
    }

    /// <summary>Same as GetStrength (the change-password dialog's name).</summary>
    public static SignalStrength Classify(string password) => GetStrength(password);

    /// <summary>The localized name of a strength ("PasswordStrength.Weak", ...).</summary>
    public static string GetLabel(SignalStrength strength) => Loc.Get("PasswordStrength." + strength);

    /// <summary>Same as GetLabel (the change-password dialog's name).</summary>
    public static string DescribeStrength(SignalStrength strength) => GetLabel(strength);
}
