/*
 * Wraps a NoteItem so the notes UI can bind to it. Every property reads and writes the wrapped
 * model directly. Only Name, Category and IsStarred raise change notifications, so changes to Id,
 * Created, Updated or Content are not announced. Starring is applied locally and synced through an
 * optional requests service that is supplied after construction via SetRequestsService.
 */
using System;
using System.Windows.Input;
using DalmeLio.Models.Notes;
using DalmeLio.Requests.Services;
using GalaSoft.MvvmLight;
using NeatView.Misc;

namespace DalmeLio.ViewModels.Notes
{
    public class NoteViewModel : ViewModelBase
    {
        private readonly NoteItem _model;
        /// <summary>
        /// Set after construction; while it is null, ToggleStar only flips the local flag and
        /// nothing is synced.
        /// </summary>
        private INotesRequestsService _requestsService;

        public NoteViewModel(NoteItem model)
        {
            _model = model;
        }

        public void SetRequestsService(INotesRequestsService service)
        {
            _requestsService = service;
        }

        public string Id
        {
            get { return Model.Id; }
            set { Model.Id = value; }
        }

        public string Name
        {
            get { return Model.Name; }
            set
            {
                Model.Name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public DateTime Created
        {
            get { return Model.Created; }
            set { Model.Created = value; }
        }

        public DateTime Updated
        {
            get { return Model.Updated; }
            set { Model.Updated = value; }
        }

        public string Content
        {
            get { return Model.Content; }
            set { Model.Content = value; }
        }

        public string Category
        {
            // A null model category reads as an empty string, so callers can compare or test it
            // without null checks.
            get { return Model.Category ?? string.Empty; }
            set
            {
                Model.Category = value;
                RaisePropertyChanged(nameof(Category));
            }
        }

        public bool IsStarred
        {
            get { return Model.IsStarred; }
            set
            {
                Model.IsStarred = value;
                RaisePropertyChanged(nameof(IsStarred));
            }
        }

        public ICommand ToggleStarCommand { get { return new DelegateCommand(ToggleStar); } }

        public NoteItem Model
        {
            get { return _model; }
        }

        /// <summary>
        /// The star flips locally before the service call; a failing call flips it back.
        /// </summary>
        private async void ToggleStar()
        {
            // Optimisticky update, DB sync na pozadi.
            IsStarred = !IsStarred;
            if (_requestsService != null)
            {
                try
                {
                    await _requestsService.ToggleStar(Id);
                }
                catch (Exception)
                {
                    // Any exception from the service flips the flag back, undoing the optimistic
                    // change. Because the method is async void, catching here keeps the failure
                    // inside this method instead of letting it escape.
                    IsStarred = !IsStarred;
                }
            }
        }
    }
}
