/*
 * Manages the device's SQLite database: a lazily built EF Core context and a companion temporary
 * database, both on the platform's database path. Construction turns on SQL logging when trace is
 * enabled, then blocks until EnsureCreated has applied migrations. If a pending migration's name
 * ends in "initial", the change counts as major and both databases are deleted before migrating.
 * Any pending migration first copies the database file to the download folder. Reset backs up,
 * deletes and migrates the main database again, then recreates the temporary one. ResetInstance
 * drops both cached instances, so the next access builds new ones.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AlviLin.Device.Foundation;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.Logging;
using Microsoft.EntityFrameworkCore;
using Prism.Services;

using AlviLin.DataDomain.DeviceDb;


namespace AlviLin.Device.Services
{ 
    public class DeviceDbContextService:IDeviceDbContextService
    {
        private readonly IAlviLinSettings _settings;
        private readonly IPlatformFilePath _platformFilePath;
        private readonly IPageDialogService _pageDialogService;
        private readonly IAlviLinLoggingService _loggingService;
        /// <summary>
        /// Set only by EnsureCreated, from the pending migration names.
        /// </summary>
        private bool _hasMajorChanges ;
        private DeviceDataContext _instance;
        private TempAlviLinDatabase _tempInstance;
        /// <summary>
        /// Command timeout in seconds, applied to each new context.
        /// </summary>
        private int _commandTimeout =30;

        public DeviceDbContextService(IPlatformFilePath platformFilePath, IPageDialogService pageDialogService,
            IAlviLinSettings settings, IAlviLinLoggingService loggingService)
        {
            _platformFilePath = platformFilePath;
            _pageDialogService = pageDialogService;
            _loggingService = loggingService;
            _settings = settings;

            // Must run before the first DbContext access, which reads the logging service's
            // LoggerFactory.
            if (_settings.EnableTrace)
            {
                _loggingService.EnableSqlLogging();
            }
            // Creation runs on a pool thread and is waited for, so no caller uses the context before
            // migration ends; the continuation logs even if migration failed, because EnsureCreated
            // catches its own errors.
            Task.Run(EnsureCreated).ContinueWith(a =>
            {
                _loggingService.GetLogger(GetType()).Debug("DB Instance Created.");
                return;
            }).Wait();
            
        }

        public INLogger Logger { get; set; }
        public DeviceDataContext DbContext
        {
            get
            {
                if (_instance != null)
                    return _instance;

                var builder = new DbContextOptionsBuilder();
                // Sensitive data logging puts parameter values into logged commands.
                builder.EnableSensitiveDataLogging(true);
                if (_settings.EnableTrace)
                {
                    builder.UseLoggerFactory(_loggingService.LoggerFactory);
                }
                
                // The connection string switches foreign key enforcement off.
                builder.UseSqlite($"Filename={_platformFilePath.GetDbPath()};Foreign Keys=False");

                _instance = new DeviceDataContext(builder.Options);
                _instance.Database.SetCommandTimeout(_commandTimeout);
                return _instance;

            }
        }

        public TempAlviLinDatabase TempDbContext
        {
            get
            {
                if (_tempInstance != null)
                {
                    return _tempInstance;
                }
                    
                _tempInstance = new TempAlviLinDatabase(_platformFilePath.GetDbPath());
                return _tempInstance;

            }
        }

        public async Task EnsureCreated()
        {
            try
            {
                var migrations = DbContext.Database.GetPendingMigrations().ToList();
                if (migrations.Any())
                {
                    // The check ignores case, so a pending migration named X_Initial marks a major
                    // change.
                    _hasMajorChanges = migrations.Any(a => a.EndsWith("initial",StringComparison.OrdinalIgnoreCase));
                    // Any pending migration triggers a backup first, whichever branch follows.
                    BackupDatabase();
                    if(_hasMajorChanges)
                    { 
                        // After both deletions, the MigrateAsync below builds the main schema from
                        // nothing.
                        await TempDbContext.Database.EnsureDeletedAsync(); 
                        await DbContext.Database.EnsureDeletedAsync(); 
                    }
                    else { await DbContext.Database.MigrateAsync(); }
                    
                }

                // Runs in every case; after the else branch it finds nothing left, and with no
                // pending migrations it does nothing.
                await DbContext.Database.MigrateAsync();
                // Creates the temporary schema only when its database does not exist, without
                // migrations.
                await TempDbContext.Database.EnsureCreatedAsync();
            }
            catch (Exception e)
            {
                
                // Logger may still be null here, because it is assigned only after construction,
                // so the logging service logger is used instead.
                (Logger ?? _loggingService.GetLogger(GetType())).Error($"DbContext creation failed: {DbContext.Database.GetDbConnection().ConnectionString} \n REASON: {e}");
            }
            
        }

        public async Task<bool> Reset()
        {
            try
            {
                // The backup runs before deletion, so the old data survives in the download
                // folder.
                BackupDatabase();
                await DbContext.Database.EnsureDeletedAsync();
                await DbContext.Database.MigrateAsync();
            }
            catch (Exception e)
            {
                var errorMsg = $"DbContext Reset failed: {DbContext.Database.GetDbConnection().ConnectionString} \n REASON: {e}";
                Logger?.Error(errorMsg);
                // The failure is shown to the user, and the temporary database is left as it was.
                await _pageDialogService.DisplayAlertAsync("DB Reset Error",errorMsg, null, "OK");
                return false;
            }

            try
            {
                // Failures on the temporary database are only logged; Reset still returns true
                // once the main database is rebuilt.
                await TempDbContext.Database.EnsureDeletedAsync();
                await TempDbContext.Database.EnsureCreatedAsync();
            }
            catch (Exception e)
            {
                Logger?.Error($"{e}");
            }
            return true;
        }

        public bool BackupDatabase()
        {
            try
            {
                // Both copies read the same source, the main database path, and differ only in
                // destination: this one is named alviLinTemp.db_bak.db in the download folder.
                const string fileName = "alviLinTemp.db";
                var source = _platformFilePath.GetDbPath()??"";
                var destination = $"{_platformFilePath.GetDownloadFolderPath()}{Path.DirectorySeparatorChar}{fileName}_bak.db";
                _platformFilePath.CopyFile(source, destination, true);
            }
            catch(Exception e)
            {
                Logger?.Error("Backup of Temp Database Failed: " + e.Message);
            }

            try
            {
                // The second copy is named after the portal, so portal demo gives alvilin_demo.db;
                // it is skipped when no portal is set, and the return value reports only this
                // copy.
                if (!string.IsNullOrEmpty(_settings.Portal))
                {
                    const string dbFileName = "alvilin";
                    var dbSource = _platformFilePath.GetDbPath()??"";
                    var dbDestination = $"{_platformFilePath.GetDownloadFolderPath()}{Path.DirectorySeparatorChar}{dbFileName}_{_settings.Portal}.db";
                    _platformFilePath.CopyFile(dbSource, dbDestination, true);
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger?.Error("Backup Database Failed: " + e.Message);
            }

            return false;
        }

        public void ResetInstance()
        {
            // The next access to either property builds a new instance, but anyone still holding
            // the old one keeps it.
            _instance = null;
            _tempInstance = null;
        }
    }
}
