/*
 * Registers the video player with the host as an in-browser app whose view is Player. It claims
 * every file as a default, never moves files to the work folder, and adds itself to HttpServer on
 * open.
 */
using DalmeLio.Apps;
using DalmeLio.Core.Models;
using RalroRel.HttpServer;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VideoPlayer
{
    public class App : InBrowserApp
    {
        public App() {  }

        public override Type View { get { return typeof(Player); } }
        public override string DisplayName { get { return StringDecryptor.GetString(689387690); } }

        public override bool IsDefault(FileEntryBase file)
        {
            return true;
        }

        public override Task<bool> ShouldTransferFilesToWorkFolder(List<FileEntryBase> files)
        {
            return Task.FromResult(false);
        }


        protected override Task OnOpen()
        {
            // The handler is added before base.OnOpen runs, so it is already in place during the
            // base open logic.
            HttpServer.AddHandler(this);

            return base.OnOpen();
        }
    }
}
