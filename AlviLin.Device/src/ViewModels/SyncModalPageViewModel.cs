/*
 * Holds the text shown on the sync progress screen, starting from a default wait message. While
 * the page is displayed, the text is replaced by each string sent under "UpdateSyncMessage". The
 * subscription is made on navigation to the page and dropped on navigation away, with the
 * finalizer as a second unsubscribe.
 */
using System;
using AlviLin.Device.Foundation;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.Logging;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace AlviLin.Device.ViewModels
{
    public class SyncModalPageViewModel : ViewModelBase
    {
        private string _syncMessage = "AlviLin is Syncing... Please Wait!";
        public virtual string SyncMessage
        {
            get => _syncMessage;
            set => SetProperty(ref _syncMessage, value);
        }

        public SyncModalPageViewModel(INavigationService navigationService,
            IAuthenticationService authenticationService,
            IPageDialogService pageDialogService,
            IAlviLinLoggingService logger,
            INotification notifier)
            : base(navigationService, authenticationService, pageDialogService, logger, notifier)
        {
        }

        private void UpdateSyncMessage(object sender, string message)
        {
            SyncMessage = message;
        }

        ~SyncModalPageViewModel()
        {
            MessagingCenter.Unsubscribe<object, string>(this, "UpdateSyncMessage");
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // The subscription is made before the base handler runs, so messages sent during
            // navigation already update the text.
            MessagingCenter.Subscribe<object, string>(this, "UpdateSyncMessage", UpdateSyncMessage);
            base.OnNavigatedTo(parameters);
            MessagingCenter.Send<object, NavigationIndexes>(this, "SelectMenuIndex", NavigationIndexes.Synchronize);
        }
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            MessagingCenter.Unsubscribe<object, string>(this, "UpdateSyncMessage");
            base.OnNavigatedFrom(parameters);
        }
    }
}
