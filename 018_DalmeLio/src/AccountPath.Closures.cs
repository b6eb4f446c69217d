using System;
using DalmeLio.Core.Base;

internal sealed partial class AccountPath
{
	private sealed partial class PredicateCache
	{
		/// <summary>
		/// Any loaded account can be suggested.
		/// </summary>
		public bool IsCandidate( AccountBase account )
		{
			return account != null;
		}
	}

	private sealed partial class PathClosure
	{
		/// <summary>
		/// The token names the account by its slug or by its title (case-insensitive).
		/// </summary>
		public bool MatchesAccount( AccountBase account )
		{
			if( account == null || string.IsNullOrEmpty( PathText ) )
			{
				return false;
			}
			return string.Equals( GetAccountSlug( account ), ToSlug( PathText ), StringComparison.Ordinal )
				|| string.Equals( account.Title, PathText, StringComparison.OrdinalIgnoreCase );
		}
	}

	private sealed partial class SlugClosure
	{
		/// <summary>
		/// Edit distance between the searched slug and the account's slug.
		/// </summary>
		public int DistanceTo( AccountBase account )
		{
			return LevenshteinDistance( Slug, GetAccountSlug( account ) );
		}
	}
}
