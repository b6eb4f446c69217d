/*
 * Drives the notifications popup. Notifications published through TriggerService are appended to
 * Items, and an unread flag is raised while the popup is closed. Setting IsOpen shows or hides a
 * single popup view, created on the first change and added to the shared popup overlay. The
 * overlay's ClosedAll event shuts the popup when another element is kept. OnBuiltUp must run after
 * TriggerService is assigned.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Extras.Views;
using DalmeLio.Requests.Notifications;
using GalaSoft.MvvmLight;
using NeatView.Misc;
using NeatView.Views;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace DalmeLio.Dialogs.Extras.ViewModels.Notifications
{
    public class NotificationsViewModel : ViewModelBase, IBuildUpInitialize
    {
        private bool _hasUnreadNotifications;
        private NotificationPopup _notificationsView;

        public NotificationsViewModel()
        {
            Items = new ObservableCollection<NotificationItemViewModel>();
        }

        private bool _isOpen;

        public ITriggerService TriggerService { get; set; }

        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                if (value == _isOpen)
                    return;
                _isOpen = value;
                RaisePropertyChanged(nameof(IsOpen));
                // Every real change of IsOpen goes through ShowPopup, including the reset done by
                // ReverseOpened.
                ShowPopup();
            }
        }

        public ObservableCollection<NotificationItemViewModel> Items { get; private set; }

        public bool HasUnreadNotifications
        {
            get => _hasUnreadNotifications;
            set
            {
                if (value == _hasUnreadNotifications)
                    return;
                _hasUnreadNotifications = value;
                RaisePropertyChanged(nameof(HasUnreadNotifications));
            }
        }

        public void OnBuiltUp()
        {
            // Uses the injected TriggerService, so the subscription cannot happen in the
            // constructor.
            TriggerService.Subscribe<DalmeLio.Requests.Notifications.Notifications.NotificationAdded>(this, OnNotificationAdded);
        }

        private void OnNotificationAdded(DalmeLio.Requests.Notifications.Notifications.NotificationAdded e)
        {
            GuiUtils.Invoke(() => Items.Add(new NotificationItemViewModel(e.Notification)), true);
            // A notification that arrives while the popup is open is not marked unread.
            if (!IsOpen)
                HasUnreadNotifications = true;
        }

        private void ShowPopup()
        {
            // Opening the popup counts as reading everything, so the flag is cleared here rather
            // than per item.
            if (IsOpen) HasUnreadNotifications = false;

            PopupOverlay overlay = PopupService.GetOverlay();

            if (_notificationsView == null)
            {
                _notificationsView = new NotificationPopup()
                {
                    Visibility = Visibility.Collapsed,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(0, 20, 180, 0),
                    DataContext = this
                };

                overlay.Add(_notificationsView);

                // Hooked only inside the creation branch, so repeated toggles do not stack
                // handlers.
                PopupService.GetOverlay().ClosedAll += ReverseOpened;
            }

            if (IsOpen)
            {
                overlay.HideAll(_notificationsView);
                _notificationsView.Visibility = Visibility.Visible;
                overlay.ShowClosingBorder();
            }
            else
            {
                // Hidden, unlike the initial Collapsed, keeps the popup's layout space after its
                // first display.
                _notificationsView.Visibility = Visibility.Hidden;
                overlay.HideClosingBorder();
            }
        }

        void ReverseOpened(object s, UIElement exception)
        {
            // If the element ClosedAll reports is this popup, it stays open; any other value sets
            // IsOpen to false, and ShowPopup then hides it.
            if ((ReferenceEquals(exception, _notificationsView)))
                return;
            IsOpen = false;
        }
    }
}
