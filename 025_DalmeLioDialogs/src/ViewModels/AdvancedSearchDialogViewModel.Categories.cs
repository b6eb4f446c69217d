/*
 * Turns the dialog's five category flags into a sequence of FileCategory values, always in the
 * same fixed order.
 */
using System.Collections.Generic;
using DalmeLio.Dialogs.ViewModels.RecentFiles;
using NeatView.ViewModels;
using DalmeLio.Dialogs.Views;

namespace DalmeLio.Dialogs.ViewModels
{
    public partial class AdvancedSearchDialogViewModel : DialogViewModel<AdvancedSearchDialog>
    {
        /// <summary>File categories ticked in the dialog.</summary>
        internal IEnumerable<FileCategory> SelectedCategories
        {
            // Being an iterator, the getter reads the flags only when enumerated, and again on
            // every new enumeration; with no flag set it yields an empty sequence.
            get
            {
                if (CatImages)
                {
                    yield return FileCategory.Images;
                }

                if (CatDocs)
                {
                    yield return FileCategory.Docs;
                }

                if (CatPdf)
                {
                    yield return FileCategory.PDF;
                }

                if (CatVideos)
                {
                    yield return FileCategory.Videos;
                }

                // Example: with only CatPdf and CatAudio set, enumeration yields PDF, then Audio.
                if (CatAudio)
                {
                    yield return FileCategory.Audio;
                }
            }
        }
    }
}
