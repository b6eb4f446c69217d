/*
 * Each key's value is its own name, so the constant and nameof of it give the same string. The
 * keys cover the dialog title, the kind, size and date options, compact labels, file categories,
 * and the summary and scope texts.
 */
namespace DalmeLio.Dialogs.Views
{
	/// <summary>
	/// Localization keys of the advanced search dialog; the view model looks each one up by its
	/// name (Loc.Get(nameof(...))).
	/// </summary>
	public partial class AdvancedSearchDialog
	{
		public const string ADVANCED_SEARCH = nameof(ADVANCED_SEARCH);
		/// <summary>
		/// The three kind keys follow the order of KindFilter: All, FilesOnly, FoldersOnly.
		/// </summary>
		public const string KIND_ALL_VALUE = nameof(KIND_ALL_VALUE);
		public const string KIND_FILES_ONLY = nameof(KIND_FILES_ONLY);
		public const string KIND_FOLDERS_ONLY = nameof(KIND_FOLDERS_ONLY);
		/// <summary>
		/// The size keys follow SizeFilterMode's order: AnySize, LargerThan, SmallerThan.
		/// </summary>
		public const string SIZE_ANY_SIZE = nameof(SIZE_ANY_SIZE);
		public const string SIZE_LARGER_THAN = nameof(SIZE_LARGER_THAN);
		public const string SIZE_SMALLER_THAN = nameof(SIZE_SMALLER_THAN);
		/// <summary>
		/// The date keys follow DateFilterMode's order, with DATE_LAST_30_DAYS in the place of
		/// LastMonth.
		/// </summary>
		public const string DATE_ANYTIME = nameof(DATE_ANYTIME);
		public const string DATE_TODAY = nameof(DATE_TODAY);
		public const string DATE_LAST_WEEK = nameof(DATE_LAST_WEEK);
		public const string DATE_LAST_30_DAYS = nameof(DATE_LAST_30_DAYS);
		public const string DATE_THIS_YEAR = nameof(DATE_THIS_YEAR);
		public const string KIND_ALL_COMPACT = nameof(KIND_ALL_COMPACT);
		public const string KIND_FILES_COMPACT = nameof(KIND_FILES_COMPACT);
		public const string KIND_FOLDERS_COMPACT = nameof(KIND_FOLDERS_COMPACT);
		/// <summary>
		/// The category keys follow FileCategory after All: Images, Docs, PDF, Videos, Audio.
		/// </summary>
		public const string CAT_IMAGES_LIST = nameof(CAT_IMAGES_LIST);
		public const string CAT_DOCUMENTS_LIST = nameof(CAT_DOCUMENTS_LIST);
		public const string CAT_PDF_BOOKS_COMPACT = nameof(CAT_PDF_BOOKS_COMPACT);
		public const string CAT_VIDEO_LIST = nameof(CAT_VIDEO_LIST);
		public const string CAT_AUDIO_LIST = nameof(CAT_AUDIO_LIST);
		public const string SUMMARY_FORMAT = nameof(SUMMARY_FORMAT);
		public const string SUMMARY_NAMED_AS = nameof(SUMMARY_NAMED_AS);
		public const string SUMMARY_LARGER_THAN = nameof(SUMMARY_LARGER_THAN);
		public const string SUMMARY_SMALLER_THAN = nameof(SUMMARY_SMALLER_THAN);
		public const string SUMMARY_MODIFIED = nameof(SUMMARY_MODIFIED);
		public const string SCOPE_PICKED_ACCOUNTS = nameof(SCOPE_PICKED_ACCOUNTS);
		public const string SCOPE_ALL_IN_FOLDER = nameof(SCOPE_ALL_IN_FOLDER);
		public const string SCOPE_ONLY_IN = nameof(SCOPE_ONLY_IN);
	}
}
