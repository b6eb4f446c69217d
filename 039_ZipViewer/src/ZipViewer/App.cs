/*
 * Registers the ZIP viewer with the host as an in-browser app. It names Viewer as its view and
 * takes its display name from ResourceStrings. It reports itself as the default for every file
 * offered and declines to have files copied to a work folder before opening.
 */
using DalmeLio.Apps;
using DalmeLio.Browser.Controls;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using NeatView.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ZipViewer.ViewModels;

namespace ZipViewer
{
    public class App : InBrowserApp
    {
        public App()
        {
        }

        public override Type View => typeof(Viewer);

        public override string DisplayName => ResourceStrings.Lookup(2056854493);

        public override bool IsDefault(FileEntryBase file)
        {
            return true;
        }

        public override Task<bool> ShouldTransferFilesToWorkFolder(List<FileEntryBase> files)
        {
            return Task.FromResult(false);
        }

        protected async override Task OnOpen()
        {
            await base.OnOpen();
        }
    }
}
