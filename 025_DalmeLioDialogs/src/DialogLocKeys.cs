namespace DalmeLio.Dialogs
{
	/// <summary>
	/// Localization keys of the folder shortcut and decryption dialogs (the key is the name, looked
	/// up with Loc.Get).
	/// </summary>
	public static class DialogLocKeys
	{
		public const string _CREATE_SHORTCUT_WINDOW_TITLE = nameof(_CREATE_SHORTCUT_WINDOW_TITLE);
		public const string You_cant_use_greek_characters_to_name_a_shortcut = nameof(You_cant_use_greek_characters_to_name_a_shortcut);
		public const string _COUNT_INSUFFICIENT_PRIVILEGES = nameof(_COUNT_INSUFFICIENT_PRIVILEGES);
		public const string Invalid_file_name = nameof(Invalid_file_name);
		public const string _ALREADY_A_FILE_WITH_THE_SAME_NAME_EXIST = nameof(_ALREADY_A_FILE_WITH_THE_SAME_NAME_EXIST);
		public const string _ENQUEUE_DECRYPTION = nameof(_ENQUEUE_DECRYPTION);
	}
}
