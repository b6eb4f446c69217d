/*
 * Lets the user name a desktop .lnk shortcut that starts the current executable with the chosen
 * folder's ID and account ID as arguments. The constructor proposes a name that is not yet taken
 * on the desktop. Each assignment to Name reruns the validation that fills AlertMessage. On
 * create, the shortcut is written through a COM object, the folder is added to the shortcut
 * settings, Explorer opens with the new file selected and the dialog closes. Any exception in that
 * sequence instead shows its message and leaves the dialog open.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DalmeLio.Browser.Item;
using DalmeLio.Core;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Settings;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels
{
  public class CreateFolderShortcutDialogViewModel : DialogViewModel<Views.CreateFolderShortcutDialog>
  {
    private string alertMessage;
    /// <summary>
    /// The folder the shortcut points to; its Name seeds the proposed shortcut name and its Model
    /// is stored in the shortcut settings.
    /// </summary>
    private readonly BrowserItemViewModel folder;
    private string name;
    /// <summary>
    /// Must be assigned before a create can succeed, because AddShortcutToShurtcutsTool reads
    /// settings through it; otherwise the exception ends up in AlertMessage.
    /// </summary>
    private ISettingsService settingsService;

    public CreateFolderShortcutDialogViewModel(BrowserItemViewModel folder)
    {
      this.folder = folder;
      // folder has to be set first, since the proposed name is built from folder.Name; assigning
      // through the property also runs DisplayWarnings once.
      this.Name = GenerateUniqueName();
    }

    public ISettingsService SettingsService
    {
      get { return this.settingsService; }
      set { this.settingsService = value; }
    }

    /// <summary>
    /// Enter runs the create command and Esc closes, so the keyboard matches the buttons.
    /// </summary>
    protected override ICommand EnterCommand => CreateCommand;
    protected override ICommand EscCommand => CloseCommand;
    public ICommand CreateCommand => new DelegateCommand(OnCreate, OnCanCreate);
    public override string Title => Loc.Get(DialogLocKeys._CREATE_SHORTCUT_WINDOW_TITLE);

    public override object Icon => new Image {
      Source = new BitmapImage(new Uri("/DalmeLio.Dialogs;component/Resources/New.png", UriKind.Relative))
    };

    protected override bool IsFocused() => this.Dialog.IsKeyboardFocusWithin;

    protected override Task OnLoaded()
    {
      // Selecting the proposed name before focusing lets the user type over it in one go.
      this.Dialog.ShortcutNameTextBox.SelectAll();
      this.Dialog.ShortcutNameTextBox.Focus();
      return base.OnLoaded();
    }

    public string AlertMessage
    {
      get { return this.alertMessage; }
      private set
      {
        // Skipping equal values avoids a change notification when nothing changed, such as
        // repeated clears to null.
        if (value == this.alertMessage)
          return;
        
        this.alertMessage = value;
        this.RaisePropertyChanged(() => this.AlertMessage);
      }
    }

    public string Name
    {
      get { return this.name; }
      set
      {
        this.name = value;
        // Validation runs on every assignment, so the warning follows each edit of the name.
        this.DisplayWarnings();
      }
    }

    private void OnCreate()
    {
      this.AlertMessage = null;

      try
      {
        // UTF-8 uses one byte per character only for ASCII, so any other character makes the
        // counts differ; for example "Café" has 4 characters but 5 bytes and is rejected.
        if (Encoding.UTF8.GetByteCount(this.Name) != this.Name.Length)
          throw new Exception(Loc.Get(DialogLocKeys.You_cant_use_greek_characters_to_name_a_shortcut));

        string targetPath = Process.GetCurrentProcess().MainModule.FileName;
        string filePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + this.Name + ".lnk";
        // Created from a fixed class ID and used late-bound through dynamic, so CreateShortcut and
        // the properties below are resolved at run time.
        dynamic shell = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));

        try
        {
          var shortcut = shell.CreateShortcut(filePath);
          try
          {
            shortcut.TargetPath = targetPath;
            shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);
            // The browse verb's shortcut options; at start the program opens the saved folder
            // with this folder ID and account ID.
            shortcut.Arguments = string.Format("--folder-id \"{0}\" --account-id \"{1}\"", this.folder.ID, this.folder.Account.ID);
            shortcut.Description = "DalmeLio folder shortcut";
            shortcut.Save();
          }
          finally
          {
            // The finally blocks release the shortcut before the object that made it, so both COM
            // references are dropped even when Save throws.
            Marshal.FinalReleaseComObject(shortcut);
          }
        }
        finally
        {
          Marshal.FinalReleaseComObject(shell);
        }

        FileEntryBase folder = this.folder.Model;
        // Runs only after the .lnk is saved, so if this throws, the file stays on the desktop
        // while the catch shows the error.
        this.AddShortcutToShurtcutsTool(folder);

        // Quoting the path keeps names with spaces intact in the /select argument.
        Process.Start("explorer.exe", "/select," + "\"" + filePath + "\"");

        this.CloseDialog(true);
      }
      catch (Exception exception)
      {
        this.AlertMessage = exception.Message ?? DialogLocKeys._COUNT_INSUFFICIENT_PRIVILEGES;
      }
    }

    private void AddShortcutToShurtcutsTool(FileEntryBase entry)
    {
      var settings = this.SettingsService.GetSettings<SettingsShortcuts>();
      settings.AddFolderIfNotExist(entry);
    }

    private void DisplayWarnings()
    {
      this.AlertMessage = null;

      string name = this.Name.Trim();

      // Only the trimmed name is checked; an invalid character returns early, so the duplicate
      // check below is skipped.
      if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
      {
        this.AlertMessage = Loc.Get(DialogLocKeys.Invalid_file_name);
        return;
      }

      if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + name + ".lnk"))
      {
        this.AlertMessage = Loc.Get(DialogLocKeys._ALREADY_A_FILE_WITH_THE_SAME_NAME_EXIST);
      }
    }

    private string GenerateUniqueName()
    {
      string nameProposal = this.folder.Name;
      int index = 1;

      // Tries the folder name, then appends a counter: with Docs.lnk and Docs (1).lnk on the
      // desktop, the loop yields Docs (2).
      while (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + nameProposal + ".lnk"))
        nameProposal = string.Format("{0} ({1})", this.folder.Name, index++);

      return nameProposal;
    }

    private bool OnCanCreate()
    {
      // Only an empty or whitespace name disables the command; a warning shown by DisplayWarnings
      // does not.
      return !string.IsNullOrWhiteSpace(this.Name);
    }
  }
}
