/*
 * A button control whose background, padding, logo opacity, two folder-mode flags and a file entry
 * are dependency properties that a parent can set or bind. It also links itself to its view model:
 * the constructor subscribes to DataContextChanged before loading the XAML. Whenever an
 * ItemButtonViewModel becomes the data context, the handler stores this control in the view
 * model's Button property so the view model can reach the control.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using DalmeLio.Core.Models;
using DalmeLio.Dialogs.ViewModels;

namespace DalmeLio.Dialogs.Views
{
	/// <summary>
	/// Interaction logic for ItemButton.xaml
	/// </summary>
	public partial class ItemButton: UserControl
	{
		/// <summary>
		/// Brush for the button background; the metadata default is null, so no brush is set here
		/// unless a caller supplies one.
		/// </summary>
		public static readonly DependencyProperty ButtonBackgroundProperty = DependencyProperty.Register(
			"ButtonBackground",
			typeof(Brush),
			typeof(ItemButton),
			new PropertyMetadata(null));

		/// <summary>
		/// OpenFolderMode and OpenParentFolderMode are separate flags, and both start as false.
		/// </summary>
		public static readonly DependencyProperty OpenFolderModeProperty = DependencyProperty.Register(
			"OpenFolderMode",
			typeof(bool),
			typeof(ItemButton),
			new PropertyMetadata(false));

		public static readonly DependencyProperty OpenParentFolderModeProperty = DependencyProperty.Register(
			"OpenParentFolderMode",
			typeof(bool),
			typeof(ItemButton),
			new PropertyMetadata(false));

		/// <summary>
		/// File entry held by the button; null until assigned.
		/// </summary>
		public static readonly DependencyProperty FileToSelectProperty = DependencyProperty.Register(
			"FileToSelect",
			typeof(FileEntryBase),
			typeof(ItemButton),
			new PropertyMetadata(null));

		/// <summary>
		/// Defaults to a padding of 15 on every side when no value is set.
		/// </summary>
		public static readonly DependencyProperty ButtonPaddingProperty = DependencyProperty.Register(
			"ButtonPadding",
			typeof(Thickness),
			typeof(ItemButton),
			new PropertyMetadata(new Thickness(15)));

		/// <summary>
		/// Defaults to 1.0, which is fully opaque.
		/// </summary>
		public static readonly DependencyProperty LogoOpacityProperty = DependencyProperty.Register(
			"LogoOpacity",
			typeof(double),
			typeof(ItemButton),
			new PropertyMetadata(1.0));

		public ItemButton()
		{
			// Hooked before InitializeComponent, so a DataContext assigned while the XAML loads
			// still reaches the handler.
			this.DataContextChanged += this.OnDataContextChanged;
			this.InitializeComponent();
		}

		public Brush ButtonBackground
		{
			get { return (Brush) this.GetValue(ItemButton.ButtonBackgroundProperty); }
			set { this.SetValue(ItemButton.ButtonBackgroundProperty, value); }
		}

		public bool OpenFolderMode
		{
			get { return (bool) this.GetValue(ItemButton.OpenFolderModeProperty); }
			set { this.SetValue(ItemButton.OpenFolderModeProperty, value); }
		}

		public bool OpenParentFolderMode
		{
			get { return (bool) this.GetValue(ItemButton.OpenParentFolderModeProperty); }
			set { this.SetValue(ItemButton.OpenParentFolderModeProperty, value); }
		}

		public FileEntryBase FileToSelect
		{
			get { return (FileEntryBase) this.GetValue(ItemButton.FileToSelectProperty); }
			set { this.SetValue(ItemButton.FileToSelectProperty, value); }
		}

		public Thickness ButtonPadding
		{
			get { return (Thickness) this.GetValue(ItemButton.ButtonPaddingProperty); }
			set { this.SetValue(ItemButton.ButtonPaddingProperty, value); }
		}

		public double LogoOpacity
		{
			get { return (double) this.GetValue(ItemButton.LogoOpacityProperty); }
			set { this.SetValue(ItemButton.LogoOpacityProperty, value); }
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Only an ItemButtonViewModel gets linked; null or any other value is ignored, and
			// nothing is done to the previous view model, which keeps its Button reference.
			if (e.NewValue is ItemButtonViewModel vm) vm.Button = this;
		}
	}
}
