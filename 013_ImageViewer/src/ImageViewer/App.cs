/*
 * Defines the in-browser image viewer app: its view, display name and free license tier. It claims
 * to be the default for any file and never asks for files to be moved to a work folder.
 */
using System;
using System.Threading.Tasks;
using DalmeLio.Apps;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Misc;
using DalmeLio.Browser.Services.MediaViewer;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Models.License;
using RalroRel.HttpServer;

namespace ImageViewer;

public class App : InBrowserApp
{
    public App()
    {
    }

    public override Type View => typeof(Viewer);
    public override string DisplayName => "Image Viewer";
    public override LicenseTier MinTier => LicenseTier.Free;

    public override bool IsDefault(FileEntryBase file)
    {
        return true;
    }

    public override Task<bool> ShouldTransferFilesToWorkFolder(
        System.Collections.Generic.List<FileEntryBase> files)
    {
        return Task.FromResult(false);
    }

    protected override async Task OnOpen()
    {
        // Registers this app with the HTTP server before the base open logic runs.
        HttpServer.AddHandler(this);
        await base.OnOpen();
    }
}
