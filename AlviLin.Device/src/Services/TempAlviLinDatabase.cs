using AlviLin.Device.Models;
using Microsoft.EntityFrameworkCore;
using Xamarin.Forms;
using System;
namespace AlviLin.Device.Services
{
    public class TempAlviLinDatabase : DbContext
    {
        public static string DbName = "alviLinTemp.db";
        string _dbPath;
        public TempAlviLinDatabase(string dbPath)
        {
            _dbPath = dbPath.Replace("alvilin.db", DbName);
        }

        public DbSet<TempActivityModel> Activities { get; set; }
        public DbSet<TempQueueModel> Queues { get; set; }
        public DbSet<TempHistoryModel> History { get; set; }
        public DbSet<TempNoteModel> JobTaskNotes { get; set; }
        public DbSet<TempJobModel> Jobs { get; set; }
        public DbSet<TempJobLocationModel> JobLocations { get; set; }
        public DbSet<TempJobContactModel> JobContacts { get; set; }
        public DbSet<TempJobAttributeModel> JobsAttributes { get; set; }
        public DbSet<TempTaskModel> JobItems { get; set; }
        public DbSet<TempOfflineModel> OfflineChanges { get; set; }
        public DbSet<TempTaskItemModel> JobTaskItems { get; set; }
        public DbSet<TempJobAssetModel> Assets { get; set; }
        public DbSet<TempJobAssetAttributesModel> AssetAttributes { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder options)
        {
            options.UseSqlite($"Filename={_dbPath}");
        }

}
}
