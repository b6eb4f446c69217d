/*
 * Turns command-line text into an account plus either a normalized path or an item id, and turns
 * such a reference back into text. Parse first rejects blank input, input longer than
 * MaxPathLength and input with control characters. It then uses FindColonStart to split off a
 * designator and sends the rest to ParseLocal, to ParseIdCarrier for an account found by
 * FindTabByToken, or to an error that may name a suggestion from FindAccountBySlug. Stored paths
 * pass through NormalizeRemotePath and ResolveListedPaths, while ToString, FormatPath and
 * FormatItemPath put the account slug and ID ahead of the path or id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Dialogs.Misc;

/// <summary>
/// Reference to a path or an item id on an account, parsed from and formatted to
/// command-line text.
/// </summary>
internal sealed partial class AccountPath
{
	/// <summary>
	/// path holds a NormalizeRemotePath result and fileId is null, except for ParseIdCarrier's id
	/// form, which sets fileId and leaves path null.
	/// </summary>
	private readonly AccountBase account;
	private readonly string path;
	private readonly string fileId;

	private AccountPath( AccountBase account, string path, string fileId )
	{
		this.account = account;
		this.path = path;
		this.fileId = fileId;
	}

	public AccountBase GetAccount() => account;
	public String Path => path;
	public String GetFileId() => fileId;
	/// <summary>
	/// ToString uses the item-id format when this is true.
	/// </summary>
	public bool HasFileId() => GetFileId() != null;

	/// <summary>
	/// Returns true when this entry is on the local account.
	/// </summary>
	public bool IsLocalAccount() => GetAccount() != null && AccountsProvider.Instance != null && AccountsProvider.Instance.LocalAccount != null && GetAccount().ID == AccountsProvider.Instance.LocalAccount.ID;

	/// <summary>
	/// Keeps the account but drops any file id, so a reference made by id becomes a path reference.
	/// </summary>
	public AccountPath WithPath( string newPath )
	{
		return new AccountPath( GetAccount(), NormalizeRemotePath( newPath ), null );
	}

	/// <summary>
	/// Unlike Parse, this does no length, control-character or colon checks; the text only goes
	/// through NormalizeRemotePath, which can still throw on a parent step above the root.
	/// </summary>
	public static AccountPath Create( AccountBase targetAccount, string newPath )
	{
		return new AccountPath( targetAccount, NormalizeRemotePath( newPath ), null );
	}

	public static AccountPath Parse( string nameFromCallerOrEntry )
	{
		if( string.IsNullOrWhiteSpace( nameFromCallerOrEntry ) )
		{
			throw new CodedException( StringTable.Lookup( -1905527255 ), StringTable.Lookup( -1905527235 ) );
		}

		// The limit counts UTF-16 characters, so a 4097-character input fails here even if it is
		// otherwise valid.
		if( nameFromCallerOrEntry.Length > MaxPathLength )
		{
			throw new CodedException( StringTable.Lookup( -1905527255 ), StringTable.Lookup( -1905526814 ) +
				nameFromCallerOrEntry.Length.ToString() + StringTable.Lookup( -1905526787 ) );
		}

		// Every character below space and DEL (127) is refused, and the error reports the
		// character's numeric code.
		foreach( char c in nameFromCallerOrEntry )
		{
			if( c < ' ' || c == 127 )
			{
				throw new CodedException(
					StringTable.Lookup( -1905527255 ),
					StringTable.Lookup( -1905526964 ) + ((int)c).ToString( StringTable.Lookup( -1905527038 ) ) + StringTable.Lookup( -1905527027 ) );
			}
		}

		// Returns the first colon followed by a slash, a backslash or an id prefix, else -1:
		// "C:\dir" gives 1, "name:id:42" gives 4, and "a:b" gives -1.
		int separatorIndex = FindColonStart( nameFromCallerOrEntry );

		// A colon at index 0, as in ":/x", leaves no designator, so the input is refused instead
		// of being read as a local path.
		if( separatorIndex == 0 )
		{
			throw new CodedException( StringTable.Lookup( -1905527255 ), StringTable.Lookup( -1905528602 ) );
		}

		if( separatorIndex > 0 )
		{
			// For "C:\dir" the designator is "C" and inputPath is "\dir"; the colon itself is
			// dropped.
			string designatorCandidate = nameFromCallerOrEntry.Substring( 0, separatorIndex );
			string inputPath = nameFromCallerOrEntry.Substring( separatorIndex + 1 );

			// A designator equal to this table string, in any case, names the local account
			// directly.
			if( designatorCandidate.Equals( StringTable.Lookup( -1905528706 ), StringComparison.OrdinalIgnoreCase ) )
			{
				return ParseLocal( inputPath );
			}

			// Otherwise the designator is tried as an account id or name, and a match hands the
			// rest to ParseIdCarrier as an id reference or a path.
			var found = FindTabByToken( designatorCandidate );
			if( found != null )
			{
				return ParseIdCarrier( found, inputPath );
			}

			// A single letter is a drive letter of the local account
			if( designatorCandidate.Length != 1 || !char.IsLetter( designatorCandidate[ 0 ] ) )
			{
				string message = StringTable.Lookup( -1905528822 ) + designatorCandidate + StringTable.Lookup( -1905528793 );
				int ignored;
				// Numeric designators skip the suggestion lookup; for any other designator, the
				// closest account is named in the message with its title, ID and the rest of the
				// input.
				AccountBase suggestion = int.TryParse( designatorCandidate, out ignored ) ? null : FindAccountBySlug( designatorCandidate );
				if( suggestion != null )
				{
					message = message + StringTable.Lookup( -1905528431 ) + suggestion.Title + StringTable.Lookup( -1905528409 ) +
						suggestion.ID.ToString() + StringTable.Lookup( -1905528391 ) + inputPath + StringTable.Lookup( -1905528511 );
				}
				throw new CodedException( StringTable.Lookup( -1905528503 ), message );
			}
		}

		// Reached with no separator, or with a single-letter designator such as "C:\dir". When the
		// text minus its last character names an account, the error message includes that
		// designator.
		if( nameFromCallerOrEntry.EndsWith( StringTable.Lookup( -1905528391 ) ) )
		{
			var noIdDesignator = nameFromCallerOrEntry.Substring( 0, nameFromCallerOrEntry.Length - 1 );
			bool tabExists = noIdDesignator.Length > 0 && FindTabByToken( noIdDesignator ) != null;
			throw new CodedException( StringTable.Lookup( -1905527255 ), tabExists
				? StringTable.Lookup( -1905525114 ) + nameFromCallerOrEntry + StringTable.Lookup( -1905528106 ) + noIdDesignator + StringTable.Lookup( -1905528177 )
				: StringTable.Lookup( -1905525114 ) + nameFromCallerOrEntry + StringTable.Lookup( -1905528479 ) );
		}

		int accountId;
		// Input that parses as an integer matching an existing account ID, such as " 7 " when
		// account 7 exists, is refused rather than read as a local file.
		if( int.TryParse( nameFromCallerOrEntry.Trim(), out accountId ) && AccountsProvider.Instance != null && AccountsProvider.Instance.Get( accountId ) != null )
		{
			throw new CodedException( StringTable.Lookup( -1905527255 ), StringTable.Lookup( -1905525114 ) + nameFromCallerOrEntry +
				StringTable.Lookup( -1905528139 ) + nameFromCallerOrEntry.Trim() + StringTable.Lookup( -1905528200 ) );
		}

		// No account designator, means local path
		return ParseLocal( nameFromCallerOrEntry );
	}

	/// <summary>
	/// targetAccount must not be null, because GetAccountSlug and the ID read dereference it. Null
	/// or empty paths are replaced by the same fallback string that NormalizeRemotePath returns for
	/// empty input.
	/// </summary>
	public static string FormatPath( AccountBase targetAccount, string targetPath )
	{
		return GetAccountSlug( targetAccount ) + StringTable.Lookup( -1905528391 ) + targetAccount.ID.ToString() + StringTable.Lookup( -1905528391 ) +
			( string.IsNullOrEmpty( targetPath ) ? StringTable.Lookup( -1905528287 ) : targetPath );
	}

	public static string FormatItemPath( AccountBase targetAccount, string itemId )
	{
		// The item id is appended as given, with no normalization.
		return GetAccountSlug( targetAccount ) + StringTable.Lookup( -1905528391 ) + targetAccount.ID.ToString() + StringTable.Lookup( -1905528279 ) + itemId;
	}

	public static string ResolvePath( AccountBase targetAccount, FileEntryBase entry, bool preferPath )
	{
		// The order of checks is as follows. No entry gives the bare form, and preferPath with a
		// full name gives a path. Otherwise an ID is used when the API supports id references, and
		// anything else falls back to FullName. Example: ID "abc", FullName "/a", preferPath false
		// and support yields the item form.
		if( entry == null )
		{
			return FormatPath( targetAccount, null );
		}
		if( preferPath && !string.IsNullOrEmpty( entry.FullName ) )
		{
			return FormatPath( targetAccount, entry.FullName );
		}
		if( !string.IsNullOrEmpty( entry.ID ) && SupportsItemIdReference( targetAccount ) )
		{
			return FormatItemPath( targetAccount, entry.ID );
		}
		return FormatPath( targetAccount, entry.FullName );
	}

	public static bool HasFullName( FileEntryBase entry )
	{
		return entry != null && !string.IsNullOrEmpty( entry.FullName );
	}

	private static bool SupportsItemIdReference( AccountBase targetAccount )
	{
		try
		{
			// A null account, a null API or any exception from GetApi all count as no support, so
			// ResolvePath falls back to the full name.
			ApiBase api = targetAccount == null ? null : ApiProvider.GetApi( targetAccount );
			return api != null && api.SupportsItemIdReference;
		}
		catch( Exception )
		{
			return false;
		}
	}

	public override string ToString()
	{
		if( !HasFileId() )
		{
			return FormatPath( GetAccount(), Path );
		}
		return FormatItemPath( GetAccount(), GetFileId() );
	}

	/// <summary>
	/// Finds the first colon followed by '/', '\' or an "id:" prefix.
	/// </summary>
	private static int FindColonStart( string s )
	{
		// The loop stops one short of the end so that s[i + 1] is always in range; a colon in the
		// last position is never a separator.
		for( int i = 0; i < s.Length - 1; i++ )
		{
			if( s[ i ] == ':' )
			{
				var nextChar = s[ i + 1 ];
				if( nextChar == '/' || nextChar == '\\' )
				{
					return i;
				}
				if( IsIdSpecStartingAt( s, i + 1 ) )
				{
					return i;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Checks if there is a "ID:" after a colon.
	/// </summary>
	private static bool IsIdSpecStartingAt( string s, int slash )
	{
		// Three characters are needed from slash on: for "a:id" with slash 2, the test 4 < 4
		// fails, so a bare "id" without its colon does not match.
		if( ( slash + 2 ) < s.Length )
		{
			if( s[ slash ] == 'i' || s[ slash ] == 'I' )
			{
				if( s[ slash + 1 ] == 'd' || s[ slash + 1 ] == 'D' )
				{
					return s[ slash + 2 ] == ':';
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Resolves the part after the account designator into either an item id or a path on <paramref name="carrier"/>.
	/// </summary>
	private static AccountPath ParseIdCarrier( AccountBase carrier, string data )
	{
		if( data != null && data.StartsWith( StringTable.Lookup( -1905528270 ), StringComparison.OrdinalIgnoreCase ) )
		{
			// Everything after the first three characters is the id; an empty id is refused.
			string idValue = data.Substring( 3 );
			if( string.IsNullOrEmpty( idValue ) )
			{
				throw new CodedException( StringTable.Lookup( -1905527255 ), StringTable.Lookup( -1905528260 ) );
			}
			return new AccountPath( carrier, null, idValue );
		}
		// Any other text, including null, becomes a normalized path on the carrier.
		return new AccountPath( carrier, NormalizeRemotePath( data ), null );
	}

	/// <summary>
	/// Search for accounts matching a token
	/// </summary>
	private static AccountBase FindTabByToken( string token )
	{
		var closure = new PathClosure();
		closure.PathText = token;
		if( AccountsProvider.Instance == null )
		{
			return null;
		}

		// A designator can carry a colon, since "work:12:/x" splits at its second colon; only the
		// text after the last colon is tried as a number, so "work:12" and "12" both look up
		// account 12.
		string idText = closure.PathText;
		int colonIndex = closure.PathText.LastIndexOf( ':' );
		// For a trailing colon such as "12:", the whole token is kept, and TryParse then fails on
		// it.
		if( colonIndex >= 0 && colonIndex < closure.PathText.Length - 1 )
		{
			idText = closure.PathText.Substring( colonIndex + 1 );
		}

		int id;
		if( int.TryParse( idText, out id ) )
		{
			return AccountsProvider.Instance.Get( id );
		}

		List<AccountBase> matches = AccountsProvider.Instance.Accounts.Where( new Func<AccountBase, bool>( closure.MatchesAccount ) ).ToList();
		// Zero or several matches give null instead of a guess, which sends Parse on to its
		// drive-letter or error branch.
		if( matches.Count != 1 )
		{
			return null;
		}
		return matches[ 0 ];
	}

	private static string ToSlug( string text )
	{
		if( text != null )
		{
			// Lower-cases with the invariant culture and replaces spaces only, so "My Drive"
			// becomes "my-drive"; null stays null.
			return text.ToLowerInvariant().Replace( ' ', '-' );
		}
		return null;
	}

	/// <summary>
	/// Finds the account whose name is closest to <paramref name="text"/>, for suggestions.
	/// </summary>
	private static AccountBase FindAccountBySlug( string text )
	{
		var closure = new SlugClosure();
		if( AccountsProvider.Instance == null || AccountsProvider.Instance.Accounts == null )
		{
			return null;
		}
		closure.Slug = ToSlug( text );
		// Candidates are ordered by DistanceTo and the lowest is taken. OrderBy is stable, so ties
		// keep the provider's account order, and no candidate gives null.
		return AccountsProvider.Instance.Accounts
			.Where( PredicateCache.CachedPredicate ?? ( PredicateCache.CachedPredicate = new Func<AccountBase, bool>( PredicateCache.Instance.IsCandidate ) ) )
			.OrderBy( new Func<AccountBase, int>( closure.DistanceTo ) )
			.FirstOrDefault();
	}

	/// <summary>
	/// distances[i, j] is the cost of turning the first i characters of first into the first j of
	/// second. Insert, delete and substitute each cost 1, and characters are compared exactly. For
	/// example, "kitten" and "sitting" give 3.
	/// </summary>
	private static int LevenshteinDistance( string first, string second )
	{
		if( string.IsNullOrEmpty( first ) )
		{
			// When both strings are null this gives 0; otherwise it gives the other string's
			// length.
			return second != null ? second.Length : 0;
		}
		if( string.IsNullOrEmpty( second ) )
		{
			return first.Length;
		}

		int[,] distances = new int[ first.Length + 1, second.Length + 1 ];
		for( int i = 0; i <= first.Length; i++ )
		{
			distances[ i, 0 ] = i;
		}
		for( int j = 0; j <= second.Length; j++ )
		{
			distances[ 0, j ] = j;
		}
		for( int i = 1; i <= first.Length; i++ )
		{
			for( int j = 1; j <= second.Length; j++ )
			{
				int cost = first[ i - 1 ] == second[ j - 1 ] ? 0 : 1;
				distances[ i, j ] = Math.Min( Math.Min( distances[ i - 1, j ] + 1, distances[ i, j - 1 ] + 1 ), distances[ i - 1, j - 1 ] + cost );
			}
		}
		return distances[ first.Length, second.Length ];
	}

	private static AccountPath ParseLocal( string data )
	{
		AccountBase localAccount = AccountsProvider.Instance == null ? null : AccountsProvider.Instance.LocalAccount;
		if( localAccount == null )
		{
			throw new CodedException( StringTable.Lookup( -1905528503 ), StringTable.Lookup( -1905527929 ) );
		}

		// Leading separators are stripped only for the colon check, so "/C:/x" is still treated as
		// a drive path, while the stored path uses the untrimmed data.
		string trimmed = data == null ? string.Empty : data.TrimStart( '/', '\\' );
		int colonIndex = trimmed.IndexOf( ':' );
		// Skip the colon of a drive letter
		if( colonIndex == 1 && char.IsLetter( trimmed[ 0 ] ) )
		{
			// Searching from index 2 means "C:/a:b" is still refused for its second colon.
			colonIndex = trimmed.IndexOf( ':', 2 );
		}
		// Any colon that is not a drive letter's is an error, so "dir:x" fails here.
		if( colonIndex >= 0 )
		{
			throw new CodedException( StringTable.Lookup( -1905527255 ), StringTable.Lookup( -1905525114 ) + data + StringTable.Lookup( -1905527887 ) );
		}
		return new AccountPath( localAccount, NormalizeRemotePath( data ), null );
	}

	/// <summary>
	/// Normalizes a path: maps '\' to '/', roots it, collapses double separators,
	/// trims a trailing separator and resolves '.' and '..' segments.
	/// </summary>
	private static string NormalizeRemotePath( string p )
	{
		// Null or empty input maps to the table fallback string instead of throwing.
		if( string.IsNullOrEmpty( p ) )
		{
			return StringTable.Lookup( -1905528287 );
		}
		// Normalize Windows-style '\' to '/'
		var result = p.Replace( '\\', '/' );
		// Guarantee rooted first character
		if( !result.StartsWith( StringTable.Lookup( -1905528287 ) ) )
		{
			result = StringTable.Lookup( -1905528287 ) + result;
		}
		// Collapse any double separators into one
		while( result.Contains( StringTable.Lookup( -1905537824 ) ) )
		{
			// The replacement repeats until the searched text is gone, since one Replace pass can
			// leave new occurrences behind.
			result = result.Replace( StringTable.Lookup( -1905537824 ), StringTable.Lookup( -1905528287 ) );
		}

		// The Length > 1 check keeps a lone root intact, and TrimEnd removes every trailing '/',
		// not just one.
		if( result.Length > 1 && result.EndsWith( StringTable.Lookup( -1905528287 ) ) )
		{
			result = result.TrimEnd( '/' );
		}

		// Segment resolution runs last, after separators are unified, so its Split('/') sees only
		// one separator kind.
		return ResolveListedPaths( result );
	}

	private static string ResolveListedPaths( string path )
	{
		// Paths with no '.' skip segment resolution entirely.
		if( path.IndexOf( '.' ) < 0 )
		{
			return path;
		}

		string[] segments = path.Split( '/' );
		var resolved = new List<string>();
		foreach( string segment in segments )
		{
			// Empty segments, such as the one before the leading separator, are dropped along with
			// segments equal to this table string.
			if( segment.Length == 0 || segment == StringTable.Lookup( -1905528511 ) )
			{
				continue;
			}
			if( segment == StringTable.Lookup( -1905537813 ) )
			{
				// A parent step with nothing left to remove is an error rather than being clamped
				// at the root.
				if( resolved.Count == 0 )
				{
					throw new CodedException( StringTable.Lookup( -1905527255 ), StringTable.Lookup( -1905525114 ) + path + StringTable.Lookup( -1905537806 ) );
				}
				resolved.RemoveAt( resolved.Count - 1 );
			}
			else
			{
				resolved.Add( segment );
			}
		}

		if( resolved.Count != 0 )
		{
			// The remaining segments are rejoined under a leading separator; if every segment was
			// removed, only the fallback string is returned.
			return StringTable.Lookup( -1905528287 ) + string.Join( StringTable.Lookup( -1905528287 ), resolved.ToArray() );
		}
		return StringTable.Lookup( -1905528287 );
	}

	private static string GetAccountSlug( AccountBase targetAccount )
	{
		// When the built slug is null or empty, a fixed table string is used instead.
		string slug = CliReferenceSlug.BuildSlug( targetAccount.Title, targetAccount.ProviderDisplayName );
		if( !string.IsNullOrEmpty( slug ) )
		{
			return slug;
		}
		return StringTable.Lookup( -1905525266 );
	}

	public const int MaxPathLength = 4096;

	[Serializable]
	private sealed partial class PredicateCache
	{
		/// <summary>
		/// The delegate is built on first use in FindAccountBySlug and reused by later calls.
		/// </summary>
		public static Func<AccountBase, bool> CachedPredicate;
		public static readonly PredicateCache Instance = new PredicateCache();
	}

	private sealed partial class PathClosure
	{
		/// <summary>
		/// Holds the token for a single FindTabByToken call; each call creates a fresh instance.
		/// </summary>
		public string PathText;
	}

	private sealed partial class SlugClosure
	{
		/// <summary>
		/// Holds the ToSlug result of the searched text, which may be null, for a single
		/// FindAccountBySlug call.
		/// </summary>
		public string Slug;
	}
}
