/*
 * Runs an empty action through the shared exception-ignoring helper.
 */
using System;
using DalmeLio.Core.Models.Settings;
using NeatView.Misc;

public static class NoOpActions
{
    public static void RunNoOp()
    {
		Action x = () => { };

		DalmeLio.Core.Misc.CommonHelper.IgnoreExceptions(x);
    }
}
