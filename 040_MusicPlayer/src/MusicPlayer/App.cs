/*
 * Defines the in-browser app that shows PlayerView, reports itself as default for every file,
 * answers false to moving files into a work folder, and registers itself with HttpServer when
 * opened.
 */
using DalmeLio.Apps;
using DalmeLio.Browser.Browser;
using DalmeLio.Core.Models;
using MusicPlayer.View;
using RalroRel.HttpServer;
using System;
using System.Threading.Tasks;

namespace MusicPlayer
{
	public class App : InBrowserApp
	{
		public App()
		{
		}

		public override Type View =>
			typeof(PlayerView);

		public override string DisplayName =>
			ResourceStrings.DecodeString(-427412024);

		public override bool IsDefault(FileEntryBase file)
		{
			return true;
		}

		public override Task<bool> ShouldTransferFilesToWorkFolder(System.Collections.Generic.List<FileEntryBase> files)
		{
			return Task.FromResult(false);
		}

		protected override async Task OnOpen()
		{
			HttpServer.AddHandler(this);
			await base.OnOpen();
		}
	}
}
