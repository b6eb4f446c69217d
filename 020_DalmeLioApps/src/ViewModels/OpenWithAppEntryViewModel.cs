/*
 * Wraps one app as a row in the open-with list. It exposes a display name with root markers
 * removed, the app's image, a settable default flag and a localised app-type label that is
 * computed once and cached.
 */
using System.Windows.Media;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using GalaSoft.MvvmLight;

namespace DalmeLio.Apps.ViewModels
{
	public class OpenWithAppEntryViewModel : ViewModelBase
	{
		private string _appType;
		private bool _isDefault;
		private readonly AppBase _app;

		public OpenWithAppEntryViewModel(AppBase app)
		{
			_app = app;
		}

		public string DisplayName
		{
			get
			{
				return RemoveRooSuffix();
			}
		}

		private string RemoveRooSuffix()
		{
			// Both the literal " (Root) " and the localised root appendage are removed. A null
			// DisplayName stays null.
			string name = App.DisplayName?.Replace(" (Root) ", string.Empty).Replace(Strings.RootAppendageText, string.Empty);
			return name;
		}

		public ImageSource Image => App.GetImage();

		public bool HasImage => Image != null;

		public bool IsDefault
		{
			get { return _isDefault; }
			set { _isDefault = value; }
		}

		public string AppType
		{
			get
			{
				// Computed on first read and then cached, because the type check uses reflection
				// over base classes.
				return _appType ?? (_appType = GetAppType());
			}
		}

		public AppBase App => _app;

		private string GetAppType()
		{
			if (CommonHelper.HasBaseClass(App.GetType(), "NetMotionApp"))
			{
				return Loc.Get(Strings.NetMotionAppType);
			}
			return Loc.Get(Strings.OtherAppType);
		}
	}
}
