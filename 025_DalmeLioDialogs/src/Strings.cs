namespace DalmeLio.Dialogs
{
	/// <summary>
	/// Localization keys of this part that callers look up by name (Loc.Get(nameof(Strings.X))).
	/// </summary>
	public static class Strings
	{
		public const string CliCommandBuilder = nameof(CliCommandBuilder);

		public const string CliBuilderFillRequired = nameof(CliBuilderFillRequired);

		public const string SelectFile = nameof(SelectFile);
	}
}
