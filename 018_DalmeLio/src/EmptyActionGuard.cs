/*
 * Passes an empty method to CommonHelper.IgnoreExceptions, so that helper runs with nothing to
 * execute.
 */
using DalmeLio.Core.Misc;

public static class EmptyActionGuard
{
	public static void RunSafely()
	{
		CommonHelper.IgnoreExceptions( DoNothing );
	}

	private static void DoNothing()
	{
	}
}
