// Namespaces that files of this part import but that hold none of the types they use (left from
// other versions of the program). Each marker only makes its namespace exist (internal, so a
// marker of the same namespace in another assembly does not clash); the translation-key classes
// are the empty containers the views' "Keys" aliases name.

namespace DalmeLio.BackupSync.Views.Converters
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Common
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Core.Dispatcher
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Core.Services.Background
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Core.Interfaces
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Core.Audio
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Dialogs.Extras.Presentation
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Dialogs.Extras.ViewModels.Jobs
{
    internal static class NamespaceMarker
    {
    }
}

namespace NeatView.Utilities
{
    internal static class NamespaceMarker
    {
    }
}

namespace NeatView.Misc.UndoCoordinator
{
    internal static class NamespaceMarker
    {
    }
}

namespace NeatView.Native
{
    internal static class NamespaceMarker
    {
    }
}

namespace NeatView.Ext
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Translations
{
    internal static class TranslationsKeys
    {
        internal static class Backup
        {
            internal static class Dialogs
            {
                internal static class ScheduledBackupsMayBeMissedWarningDialog
                {
                }
            }

            internal static class Wizard
            {
                internal static class Pages
                {
                    internal static class Review
                    {
                    }

                    internal static class Settings
                    {
                        internal static class MissedRunPolicySettings
                        {
                        }
                    }
                }
            }
        }
    }
}
