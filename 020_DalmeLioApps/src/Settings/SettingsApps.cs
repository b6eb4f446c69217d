/*
 * Holds the user's choices for how files open in apps: a map from file extension to app name, plus
 * options for cloud document editors, the text editor, local media and video playback. Each option
 * keeps a nullable backing field whose getter fills in and stores a default on first read. Each
 * option setter, and each map change made through SetAssociatedApp or ClearAssociations, raises a
 * property-changed notification through the base class.
 */
using System.Collections.Generic;
using DalmeLio.Core.Models;

namespace DalmeLio.Apps.Settings;

public class SettingsApps : SettingsBase
{
	/// <summary>
	/// Null until first read or write; each getter below uses ??= to store its default, so reading
	/// an unset option also writes that default into the field (true here).
	/// </summary>
	private bool? _defaultUseGoogleDocsForGoogleDrive;
	private bool? _defaultUseMicrosoft365ForOneDrive;
	private DocEditOpenMode? _googleDocsOpenMode;
	private DocEditOpenMode? _microsoft365OpenMode;
	private bool? _allowTextEditorOpenAnyFile;
	private LocalAppMediaOpenPreference? _localAppMediaOpenPreference;
	private VideoDecodeMode? _videoDecodeMode;
	private int? _monacoEditorFontSize;
	private double? _videoVolume;

	public SettingsApps()
	{
		// Created here so lookups do not start on a null map; this dictionary uses the default
		// case-sensitive comparer, so ".PDF" and ".pdf" are separate entries.
		AssociatedApps = new Dictionary<string, string>();
	}

	public Dictionary<string, string> AssociatedApps { get; set; }

	/// <summary>
	/// Returns null instead of throwing when the extension has no entry; a null extension still
	/// throws from ContainsKey.
	/// </summary>
	public string GetAssociatedApp(string extension)
	{
		if (!AssociatedApps.ContainsKey(extension))
			return null;
		else
			return AssociatedApps[extension];
	}

	/// <summary>
	/// Adds or overwrites, so a second call for the same extension replaces the earlier app name;
	/// the notification names the whole map because single entries have no property of their own.
	/// </summary>
	public void SetAssociatedApp(string extension, string appName)
	{
		AssociatedApps[extension] = appName;
		OnPropertyChanged(nameof(AssociatedApps));
	}

	public void ClearAssociations()
	{
		AssociatedApps.Clear();
		OnPropertyChanged(nameof(AssociatedApps));
	}

	public bool DefaultUseGoogleDocsForGoogleDrive
	{
		get => _defaultUseGoogleDocsForGoogleDrive ??= true;
		set
		{
			_defaultUseGoogleDocsForGoogleDrive = value;
			OnPropertyChanged(nameof(DefaultUseGoogleDocsForGoogleDrive));
		}
	}

	public bool DefaultUseMicrosoft365ForOneDrive
	{
		get => _defaultUseMicrosoft365ForOneDrive ??= true;
		set
		{
			_defaultUseMicrosoft365ForOneDrive = value;
			OnPropertyChanged(nameof(DefaultUseMicrosoft365ForOneDrive));
		}
	}

	public DocEditOpenMode GoogleDocsOpenMode
	{
		get => _googleDocsOpenMode ??= DocEditOpenMode.Ask;
		set
		{
			_googleDocsOpenMode = value;
			OnPropertyChanged(nameof(GoogleDocsOpenMode));
		}
	}

	public DocEditOpenMode Microsoft365OpenMode
	{
		get => _microsoft365OpenMode ??= DocEditOpenMode.Ask;
		set
		{
			_microsoft365OpenMode = value;
			OnPropertyChanged(nameof(Microsoft365OpenMode));
		}
	}

	public bool AllowTextEditorOpenAnyFile
	{
		get => _allowTextEditorOpenAnyFile ??= true;
		set
		{
			_allowTextEditorOpenAnyFile = value;
			OnPropertyChanged(nameof(AllowTextEditorOpenAnyFile));
		}
	}

	public LocalAppMediaOpenPreference LocalAppMediaOpenPreference
	{
		get => _localAppMediaOpenPreference ??= LocalAppMediaOpenPreference.Ask;
		set
		{
			_localAppMediaOpenPreference = value;
			OnPropertyChanged(nameof(LocalAppMediaOpenPreference));
		}
	}

	/// <summary>
	/// The default of 14 applies only while the field is null; the setter stores whatever int it is
	/// given.
	/// </summary>
	public int MonacoEditorFontSize
	{
		get => _monacoEditorFontSize ??= 14;
		set
		{
			_monacoEditorFontSize = value;
			OnPropertyChanged(nameof(MonacoEditorFontSize));
		}
	}

	public VideoDecodeMode VideoDecodeMode
	{
		get => _videoDecodeMode ??= VideoDecodeMode.Software;
		set
		{
			_videoDecodeMode = value;
			OnPropertyChanged(nameof(VideoDecodeMode));
		}
	}

	public double VideoVolume
	{
		// A default of 0.75 is stored on first read; like the other setters, the value is kept
		// exactly as given.
		get => _videoVolume ??= 0.75;
		set
		{
			_videoVolume = value;
			OnPropertyChanged(nameof(VideoVolume));
		}
	}
}
