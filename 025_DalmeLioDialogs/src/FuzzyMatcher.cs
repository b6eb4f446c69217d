static class FuzzyMatcher
{
	/// <summary>Scored subsequence match. Returns int.MinValue when the needle's
	/// characters don't all appear in `haystack` in order.
	///
	/// Scoring:
	///   • +1 per matched char
	///   • +2 per character already part of a consecutive run (snowballs so that
	///     long contiguous matches dominate over scattered ones)
	///   • +3 bonus when the match lands at the start or right after a word
	///     boundary (space, dash, dot, slash, backslash, underscore, middle dot)
	///   • +1 bonus while the match is still a prefix of the haystack
	///
	/// Empty needle is treated as a match with score 0.</summary>
	public static int Score(string needle, string haystack)
	{
		if (string.IsNullOrEmpty(needle)) return 0;
		if (string.IsNullOrEmpty(haystack)) return int.MinValue;

		// ni indexes the next needle char to find; the scan is greedy, taking each first
		// occurrence.
		int ni = 0;
		int score = 0;
		int consecutive = 0;
		bool wordStart = true;

		for (int h = 0; h < haystack.Length && ni < needle.Length; h++)
		{
			char hc = haystack[h];
			// Comparison is exact, so case must already match, or both strings be normalised by
			// the caller.
			if (hc == needle[ni])
			{
				// +1 base, +2 per consecutive: run-length contributes quadratically
				// because each subsequent run char both earns base and continues.
				score += 1 + consecutive * 2;
				if (wordStart) score += 3;
				// Prefix bonus while every haystack char so far has matched.
				if (h == ni) score += 1;
				consecutive++;
				ni++;
			}
			else
			{
				consecutive = 0;
			}

			// Checked after matching, so the flag applies to the following character.
			switch (hc)
			{
			case ' ': case '-': case '.': case '/': case '\\': case '_': case '·':
				wordStart = true;
				break;
			default:
				wordStart = false;
				break;
			}
		}

		// Needle didn't fully match — missing a char is a hard fail, not a score tier.
		if (ni != needle.Length) return int.MinValue;

		return score;
	}
}
