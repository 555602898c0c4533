/*
 * Base class for Prism view models that supplies navigation helpers, bindable state properties and
 * a process-wide log of user activity timing. Static members hold that log: LogTaskTiming and
 * LogAppTiming append UserActivityLog entries to TimingEntries under TimingLock, while WorkingTask
 * and WorkingTaskId record which job task is being timed. The constructor and the base
 * OnNavigatedFrom each call FlushTimingEntries, which stamps pending entries with version, user
 * and location and then saves them through the authentication service. The base OnNavigatedTo
 * stops timing any task still marked as working.
 */
using System;
using Prism.Mvvm;
using Prism;
using AlviLin.Device.Interfaces;
using Prism.Services;
using Prism.Navigation;
using AlviLin.DataDomain.Common.Models.Spatial;
using Prism.Commands;
using System.Collections.Generic;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Models;
using System.Linq;
using System.Threading.Tasks;
using AlviLin.Device.Interfaces.Logging;
using AlviLin.DataDomain.Common.Models.Auditing;

namespace AlviLin.Device.Foundation
{
    public abstract class ViewModelBase : BindableBase, INavigationAware, INavigatedAware
    {
        /// <summary>
        /// Static so every view model shares it; the Version setter writes it, and each flushed
        /// entry is stamped with it.
        /// </summary>
        public static string AppVersion = "0.0.0";
        /// <summary>
        /// Task Id of the currently active Job Task. Used to track time working on a task.
        /// </summary>
        public static Guid? WorkingTaskId;
        /// <summary>
        /// Shared across all view models; it pairs with WorkingTaskId, and LogTaskTiming sets or
        /// clears both together.
        /// </summary>
        public static JobItem WorkingTask;
        /// <summary>
        /// Shared queue of entries not yet saved. Every read and write goes through TimingLock
        /// because flushes from several view models can overlap.
        /// </summary>
        public static ICollection<UserActivityLog> TimingEntries = new List<UserActivityLog>();
        private static readonly object TimingLock = new object();

        public readonly INLogger Logger;

        #region Navigation Properties 

        public readonly INavigationService NavigationService;
        public readonly IPageDialogService PageDialogService;
        public readonly IAuthenticationService AuthenticationService;

        #endregion

        protected ViewModelBase(
            INavigationService navigationService,
            IAuthenticationService authenticationService,
            IPageDialogService pageDialogService,
            IAlviLinLoggingService logger,
            INotification notifier)
        {
            NavigateCommand = new DelegateCommand<string>(DoNavigate);

            NavigationService = navigationService;
            AuthenticationService = authenticationService;
            PageDialogService = pageDialogService;
            // The logger is created for the concrete subclass type, so log lines name the derived
            // view model.
            Logger = logger.GetLogger(GetType());
            LoggingService = logger;
            Notifier = notifier;

            // Each new view model tries to save entries that earlier pages queued.
            FlushTimingEntries();
        }

        protected void SetTitle(string txt)
        {
            // Writes the backing field directly, so no PropertyChanged is raised and a bound title
            // does not refresh.
            _title = txt;
        }

        private string _version = "0.0.0";

        public string Version
        {
            get => _version;
            set
            {
                SetProperty(ref _version, value);
                // Mirrors the instance value into the static field used when entries are flushed.
                AppVersion = _version;
            }
        }

        #region Command Properties 

        public DelegateCommand<string> NavigateCommand { get; }

        #endregion

        public readonly IAlviLinLoggingService LoggingService;
        public readonly INotification Notifier;
        private bool _isLandscapeField;
        public virtual bool IsLandscape
        {
            get => _isLandscapeField;
            set
            {
                if (_isLandscapeField != value)
                {
                    SetProperty(ref _isLandscapeField, value);
                    WriteDebug($"IsLandscape = {value}");
                }
            }
        }

        #region Focus Code

        private string _btnResetFocus;
        public virtual string BtnResetFocus
        {
            get { return _btnResetFocus; }
            set
            {
                if (_btnResetFocus != value)
                {
                    SetProperty(ref _btnResetFocus, value);
                }
            }
        }

        #endregion Focus Code



        private string _message;
        public string Message
        {
            get { return _message; }
            set
            {
                if (_message != value)
                {
                    SetProperty(ref _message, value);
                }
            }
        }

        #region Observable Properties 

        public virtual bool IsLoggedIn
        {
            // The getter ignores _isLoggedIn and reports whether a current user exists; the setter
            // only raises change notification.
            get { return AuthenticationService?.CurrentUser != null; }
            set
            {
                SetProperty(ref _isLoggedIn, value);
            }
        }

        private bool _isLoggedIn;

        public virtual bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                SetProperty(ref _isBusy, value);
            }
        }

        private bool _isBusy;

        public virtual bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                SetProperty(ref _isLoading, value);
            }
        }

        private bool _isLoading;

        private string _title = string.Empty;
        public virtual string Title
        {
            get { return _title; }
            set
            {
                SetProperty(ref _title, value);
            }
        }

        #endregion


        public virtual async void DoNavigate(string path)
        {
            // async void, so navigation failures are not returned to the command that invoked
            // this.
            await NavigationService.NavigateAsync(path, null, null, false);
        }

        public virtual Task<INavigationResult> NavigateModal(string path)
        {
            // The third argument asks Prism to navigate modally.
            return NavigationService.NavigateAsync(path, null, true, false);
        }

        public virtual Task<INavigationResult> GoBack(bool modal)
        {
            return NavigationService.GoBackAsync(null, modal, false);
        }

        #region INavigationAware 

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
            WriteDebug($"Navigated From {NavigationService.GetNavigationUriPath()} w/ Params {parameters}");
            
            // Leaving a page queues a save of the timing entries gathered while the page was
            // shown.
            FlushTimingEntries();
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
            WriteDebug($"Navigated To {NavigationService.GetNavigationUriPath()} w/ Params {parameters}");

            if(WorkingTaskId != null)
            {
                // A null target with isEntry false records StopWork for the timed task and clears
                // WorkingTask and WorkingTaskId.
                LogTaskTiming(null, false);
            }
        }

        public virtual void ResetMessageCenterListener()
        {

        }

        public async Task GoBackToRootPage(bool modal = false)
        {
            try
            {
                // Any exception from navigation is caught below and discarded, so callers see no
                // failure.
                await NavigationService.GoBackToRootAsync(null);

                WriteDebug("CURRENT = " + NavigationService.GetNavigationUriPath());
            }
            catch (Exception e)
            {
            }
        }

        #endregion

        public void WriteDebug(String debugMsg)
        {
        }

        /// <summary>
        /// Log an timing action to the Time log. Used to track time spent on specific tasks during a job.
        /// </summary>
        /// <param name="targetTask"></param>
        /// <param name="isEntry"></param>
        public static void LogTaskTiming(JobItem targetTask, bool isEntry)
        {
            // The lock has no braces, so it covers the whole following if statement. Nothing is
            // logged when both targetTask and WorkingTask are null.
            lock (TimingLock)
            if(targetTask != null || WorkingTask != null)
            {
                if (isEntry)
                {
                    // Entry path: with no working task, the target is adopted; with a null target,
                    // the current working task is restarted.
                    if (WorkingTask == null && targetTask != null)
                    {
                        WorkingTask = targetTask;
                    }

                    if (targetTask == null)
                    {
                        targetTask = WorkingTask;
                    }

                    // Switching tasks while one is being timed closes the old interval first. For
                    // example, with A timed, calling (B, true) adds StopWork for A and then
                    // StartWork for B.
                    if (targetTask.Id != WorkingTask.Id && WorkingTaskId != null)
                    {
                        TimingEntries.Add(new UserActivityLog()
                        {
                            Id = Guid.NewGuid(),
                            ActivityType = ActivityType.JobTask_StopWork,
                            JobTaskId = WorkingTask.Id,
                            JobId = WorkingTask.JobId,
                            TimeStamp = DateTime.UtcNow,
                            Platform = MessageSource.Mobile_Phone,
                            AssignedUserId = WorkingTask.Job?.AssignedUserId
                        });
                    }

                    WorkingTask = targetTask;
                    WorkingTaskId = WorkingTask.Id;

                    TimingEntries.Add(new UserActivityLog()
                    {
                        Id = Guid.NewGuid(),
                        ActivityType = ActivityType.JobTask_StartWork,
                        JobTaskId = WorkingTask.Id,
                        JobId = WorkingTask.JobId,
                        TimeStamp = DateTime.UtcNow,
                        Platform = MessageSource.Mobile_Phone,
                        AssignedUserId = WorkingTask.Job?.AssignedUserId
                    });

                }
                else
                {
                    // Exit path: if nothing is working, the given target is adopted so a stop
                    // entry can refer to it.
                    if(WorkingTask == null && targetTask != null)
                    {
                        WorkingTask = targetTask;
                    }

                    // A stop entry is written only if a task was actually being timed; both fields
                    // are cleared either way.
                    if (WorkingTaskId != null)
                    {
                        TimingEntries.Add(new UserActivityLog()
                        {
                            Id = Guid.NewGuid(),
                            ActivityType = ActivityType.JobTask_StopWork,
                            JobTaskId = WorkingTask.Id,
                            JobId = WorkingTask.JobId,
                            TimeStamp = DateTime.UtcNow,
                            Platform = MessageSource.Mobile_Phone,
                            AssignedUserId = WorkingTask.Job?.AssignedUserId
                        });
                    }
                    
                    WorkingTask = null;
                    WorkingTaskId = null;
                }
            }
        }

        /// <summary>
        /// Log a timing entry for the application to track user actions and overalp time.
        /// </summary>
        /// <param name="action"></param>
        public static void LogAppTiming(ActivityType action)
        {
            // The lock covers just the Add. App entries carry no task or job ids, and the flush
            // later fills in the user fields.
            lock (TimingLock)
            TimingEntries.Add(new UserActivityLog()
            {
                Id = Guid.NewGuid(),
                ActivityType = action,
                TimeStamp = DateTime.UtcNow,
                Platform = MessageSource.Mobile_Phone
            });
        }

        private async Task FlushEntries()
        {
            try
            {
                // Skipped while a sync runs or when nothing is queued. If there is no current
                // user, the method returns below and leaves the entries queued.
                if (!IsSyncRunning() && TimingEntries.Count > 0)
                {
                    try
                    {
                        var user = AuthenticationService.CurrentUser;
                        if (user == null) return;

                        // Starts from the user's stored last location, and each coordinate may be
                        // null.
                        var geo = new GeoPoint()
                        {
                            Latitude = user.LastLocation?.Latitude,
                            Longitude = user.LastLocation?.Longitude,
                            Hdop = user.LastLocation?.Hdop
                        };

                        try
                        {
                            var currLocation = LoggingService.GetLocationService().GetLastKnownLocation();
                            // The device's last known fix replaces the stored location only when
                            // both coordinates are nonzero; Hdop becomes 0 when no value is
                            // available.
                            if (Math.Abs(currLocation.Latitude) > 0 && Math.Abs(currLocation.Longitude) > 0)
                            {
                                geo.Latitude = currLocation.Latitude;
                                geo.Longitude = currLocation.Longitude;
                                geo.Hdop = LoggingService.GetLocationService().HdopValue ?? 0;
                            }
                        }
                        catch (Exception e1)
                        {
                            //do nothing
                        }

                        List<UserActivityLog> entries;
                        // The snapshot and the clear happen under one lock, so entries added
                        // during the awaited save go into the emptied queue and are not lost.
                        lock (TimingLock)
                        {
                            entries = TimingEntries.ToList();
                            TimingEntries.Clear();
                        }
                        // The queue can be drained between the earlier count check and this lock
                        // by another flush, so it is checked again.
                        if (entries.Count == 0) return;

                        foreach (var item in entries)
                        {
                            item.VersionInfo = AppVersion;
                            item.UserId = user.Id;
                            // Entries without an assigned user, such as those from LogAppTiming,
                            // default to the current user.
                            item.AssignedUserId = item.AssignedUserId ?? user.Id;

                            // Each entry gets its own GeoPoint instance rather than sharing geo.
                            item.GPS = new GeoPoint()
                            {
                                Latitude = geo.Latitude,
                                Longitude = geo.Longitude,
                                Hdop = geo.Hdop
                            };
                        }

                        try
                        {
                            await AuthenticationService.SaveUserActivities(entries);
                        }
                        catch
                        {
                            // If the save throws, the entries are put back and retried on the next
                            // flush.
                            lock (TimingLock)
                            {
                                foreach (var item in entries) TimingEntries.Add(item);
                            }
                            // The rethrown exception is caught by the enclosing handler, which
                            // logs it.
                            throw;
                        }
                    }
                    catch (Exception e) { Logger.Error($"{e.Message}\n{e.StackTrace}"); }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"{ex}");
            }
        }

        /// <summary>
        /// Fire-and-forget, queued on the caller's (main) thread after the caller's own work, as the
        /// pages' reads of the shared device contexts are (a save from the thread pool met a page's
        /// read on the same context). Callers do not wait, and FlushEntries catches its own exceptions.
        /// </summary>
        public async void FlushTimingEntries()
        {
            await Task.Yield();
            await FlushEntries();
        }

        /// <summary>
        /// The base class returns false, so flushing always proceeds unless a derived class
        /// overrides this.
        /// </summary>
        public virtual bool IsSyncRunning()
        {
            return false;
        }
    }
}
