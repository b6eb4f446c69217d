using System;
using DalmeLio.Applications.Margin;
using DalmeLio.Apps.UI.VM;
using DalmeLio.Core.Models.Settings;
using NeatView.Applications.Dialog;
using NeatView.Misc;

public static class NoOpActions
{
    public static void RunNoOp()
    {
		// An empty action passed through IgnoreExceptions, so calling this has no effect.
		Action x = () => { };

		DalmeLio.Core.Misc.CommonHelper.IgnoreExceptions(x);
    }
}
