/*
 * Accordion section for compression settings. When a new backup is created, it loads the
 * compression level from the application's settings into the backup on the first load. In edit
 * mode it leaves the existing level alone. It never reports errors, so it never blocks the
 * settings page.
 */
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DalmeLio.BackupSync.Views.Backup;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Models.Backup;
using NeatView.Controls;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.Backup.Wizard.Settings
{
	internal class CompressionSettingsDialogVm : AccordionPageDialogViewModel<CompressionSettingsDialog>
	{
		private readonly bool _isEditMode;
		private bool _isAdvancedMode;
		private bool _defaultsApplied;
		public CompressionSettingsDialogVm(BackupItemVm vm, bool isEditMode)
		{
			_isEditMode = isEditMode;
			Vm = vm;
			Tooltip = Loc.Get("Backup.Wizard.Compression.Tooltip");
		}
		public BackupItemVm Vm { get; }
		[Obfuscation(Exclude = true, Feature = "renaming")]
		public ISettingsService SettingsService { get; set; }
		public override string Title => Loc.Get("Backup.Wizard.Compression.Title");
		public override object Icon => FlatIcon.Get("CompressionIcon");
		public bool IsLocalItems => Vm.SourceItems.Any(c => c.AccountId == 1000);
		public override bool IsValid => true;
		public bool IsAdvancedMode { get { return _isAdvancedMode; } set { if (value == _isAdvancedMode) { return; } _isAdvancedMode = value; RaisePropertyChanged(); } }
		protected override Task OnLoaded()
		{
			Init();
			return base.OnLoaded();
		}
		/// <summary>
		/// Runs again on reload; the level is taken from settings only the first time, so a reload
		/// keeps the user's choice.
		/// </summary>
		protected override Task OnReLoaded()
		{
			Init();
			return base.OnReLoaded();
		}
		private void Init()
		{
			// _defaultsApplied is set before the settings are read, so the settings level is
			// applied at most once per dialog instance, even if the read throws.
			if (!_isEditMode && !_defaultsApplied) {
				_defaultsApplied = true;
				// SettingsService must be set before the first load when creating. The settings
				// page creates this section with BuildUp().
				SettingsCompression compressionSettings = SettingsService.GetSettings<SettingsCompression>();
				Vm.ZipCompressionLevel = compressionSettings.CompressionLevel;
			}
		}
	}
}
