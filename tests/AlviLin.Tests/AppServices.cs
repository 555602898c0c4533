using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using AlviLin.Device.Foundation;
using AlviLin.Device.Foundation.Auth;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.DataStores;
using AlviLin.Device.Interfaces.Logging;
using AlviLin.Device.Models;
using AlviLin.Device.Services;
using AlviLin.Device.Stores;
using Prism.Services;
using Unity;
using Xamarin.Essentials;
using Xamarin.Forms.GoogleMaps;

namespace AlviLin.Tests
{
    /// <summary>
    /// The app's services as App.RegisterServices registers them, with the phone's settings the start gives
    /// (Portal demo over http). Until App and 004 build, this is the one place that builds them: it then becomes a
    /// resolve from the App's container (with DroidInitializer), and the small phone classes below go.
    /// </summary>
    internal static class AppServices
    {
        public static IUnityContainer Create(string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            if (!Xamarin.Forms.Forms.IsInitialized)
                Xamarin.Forms.Forms.Init(null, null);
            Plugin.Settings.CrossSettings.DataFolder = dataFolder;
            Phone.Folder = dataFolder;

            var c = new UnityContainer();
            // DroidInitializer's part, and Prism's dialog service
            c.RegisterType<IPlatformFilePath, Phone>();
            c.RegisterType<IDeviceInfoService, Phone>();
            c.RegisterType<ILocationUpdater, Phone>();
            c.RegisterType<INLogManager, Phone>();
            c.RegisterType<AFileService, PhoneFiles>();
            c.RegisterType<INotification, Phone>();
            c.RegisterType<IPageDialogService, Phone>();
            // App.RegisterServices
            c.RegisterSingleton<IAlviLinLoggingService, AlviLinLoggingService>();
            c.RegisterSingleton<IAuthenticationService, AuthenticationService>();
            c.RegisterSingleton<IDeviceDbContextService, DeviceDbContextService>();
            c.RegisterSingleton<ISyncService, SyncService>();
            c.RegisterSingleton<ITaskRuleService, TaskRuleService>();
            c.RegisterSingleton<ILocationService, AlviLinLocationService>();
            c.RegisterSingleton<IHousekeeper, HousekeepingService>();
            c.RegisterType<IAlviLinUserDataStore, AlviLinUserDataStore>();
            c.RegisterType<IConfigurationDataStore, ConfigurationDataStore>();
            c.RegisterType<IWorkflowDataStore, WorkflowDataStore>();
            c.RegisterType<IJobDataStore, JobDataStore>();
            c.RegisterType<IJobItemDataStore, JobItemDataStore>();
            c.RegisterType<ISyncDataStore, SyncDataStore>();
            c.RegisterType<IJobBackgroundSyncDataStore, JobBackgroundSyncDataStore>();
            c.RegisterType<IJobEventDataStore, JobEventDataStore>();
            c.RegisterType<IUserActivityDataStore, UserActivityDataStore>();
            c.RegisterType<IUserValidator, UserValidator>();
            c.RegisterType<IApiClientService, ApiClientService>();
            c.RegisterType<IFileDownloadService, FileDownloadService>();
            c.RegisterType<IFileUploadService, FileUploadService>();
            c.RegisterType<IAlviLinSettings, AlviLinSettings>();

            var settings = c.Resolve<IAlviLinSettings>();
            settings.Portal = "demo";
            settings.ApiProtocol = "http";
            return c;
        }

        private class Phone : IPlatformFilePath, IDeviceInfoService, ILocationUpdater, INLogManager, INLogger, INotification, IPageDialogService
        {
            public static string Folder;
            public string GetDbPath() => Path.Combine(Folder, "alvilin.db");
            public string GetApplicationPath() => Folder;
            public string GetDownloadFolderPath(string subFolder = null) => Directory.CreateDirectory(Path.Combine(Folder, "Download", subFolder ?? "")).FullName;
            public void CopyFile(string source, string target, bool overwrite) { if (File.Exists(source)) File.Copy(source, target, overwrite); }
            public string GetSignatureFolder() => GetDownloadFolderPath("Signatures");
            public bool IsOnline(bool requireFastConnection = false) => true;
            public AlviLinDeviceInfo GetDeviceInfo() => new AlviLinDeviceInfo { IsOnline = true, DeviceName = "test" };
            public string GetIdentifier() => "test";
            public string GetVersion() => "1";
            public string GetBuild() => "1";
            public int AppUid() => 1;
            public long GetUidTxBytes(int uid) => 0;
            public long GetUidRxBytes(int uid) => 0;
            public bool IsConnectedFast() => true;
            public Position GetLastKnownLocation() => new Position(-33.84, 151.15);
            public Task<Position> GetCurrentLocation() => Task.FromResult(GetLastKnownLocation());
            public Task<Position> GetCurrentLocation(GeolocationAccuracy accuracy) => GetCurrentLocation();
            public int MinRefreshTime { get; set; }
            public void StartLocationUpdates(int locationRefreshInterval = 60) { }
            public double? HdopValue { get; set; }
            public void StopUpdates() { }
            public string LogFileName => "";
            public INLogger GetLog(Type type) => this;
            public void Trace(string text, params object[] args) { }
            public void Debug(string text, params object[] args) { }
            public void Info(string text, params object[] args) { }
            public void Warn(string text, params object[] args) { }
            public void Error(string text, params object[] args) => Console.WriteLine(text);
            public void Fatal(string text, params object[] args) => Console.WriteLine(text);
            public void TrackEvent(string eventName, params object[] args) { }
            public void TrackEvent(string eventName, Dictionary<string, string> args) { }
            public void TrackError(Exception exception, Dictionary<string, string> properties = null) => Console.WriteLine(exception);
            public void ToastMessage(string message) { }
            public void ToastMessage(string message, bool isLong) { }
            public Task DisplayAlertAsync(string title, string message, string cancelButton) => Task.CompletedTask;
            public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton) => Task.FromResult(false);
            public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons) => Task.FromResult(cancelButton);
        }

        private class PhoneFiles : AFileService
        {
            public override string PickFile() => null;
            public override void OpenFile(string filePath) { }
        }
    }
}
