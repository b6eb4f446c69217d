namespace DalmeLio.Dialogs
{
	/// <summary>
	/// Keys of the icons (FlatIcon.Get) the dialogs of this part name.
	/// </summary>
	public static class FlatIcons
	{
		public const string Encrypted = nameof(Encrypted);
	}
}
