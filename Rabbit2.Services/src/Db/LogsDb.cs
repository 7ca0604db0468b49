/*
 * Stores timing log entries (LogTime) for race stages in a local SQLite file and keeps adjustment
 * entries in the in-memory TimesAdjustsAlert collection. Saving an adjustment both posts it into
 * the collection and inserts it into the database, while the Remove methods take entries out of
 * the collection only and never touch the database. Every change to the collection is posted to
 * the main thread and made under a lock on the collection itself, but the Where filters that pick
 * what to remove run on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Rabbit2.Services.Helpers;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Rabbit2.Services.Db
{
    public class LogsDb
    {
        readonly SQLiteAsyncConnection database;

        /// <summary>
        /// Opens or creates LogsDb.db3 inside dbPath and blocks until the LogTime table exists. If
        /// any step fails, the table is dropped, the connection closed and the file deleted, then a
        /// fresh database is created, so existing logs are lost; errors from that second attempt
        /// propagate out of the constructor.
        /// </summary>
        public LogsDb(string dbPath)
        {
            TimesAdjustsAlert = new ObservableCollection<LogTime>();
            try
            {
                database = new SQLiteAsyncConnection(Path.Combine(dbPath, "LogsDb.db3"));
                database.CreateTableAsync<LogTime>(CreateFlags.ImplicitPK | CreateFlags.AutoIncPK).Wait();
            }
            catch
            {
                // database is still null here if the connection constructor threw, so each call is
                // wrapped and its failure ignored.
                try { database.DropTableAsync<LogTime>().Wait(); } catch { }
                try { database.CloseAsync().Wait(); } catch { }
                File.Delete(Path.Combine(dbPath, "LogsDb.db3"));
                database = new SQLiteAsyncConnection(Path.Combine(dbPath, "LogsDb.db3"));
                database.CreateTableAsync<LogTime>(CreateFlags.ImplicitPK | CreateFlags.AutoIncPK).Wait();
            }
        }

        public Task<int> SaveLogTimeAsync(LogTime item)
        {
            if (item.IsAdjust)
            {
                // Posted rather than run inline: the add happens later on the main thread, after
                // this method has already started the insert.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        lock (TimesAdjustsAlert)
                        {
                            TimesAdjustsAlert.Add(item);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLogger.TrackError(ex);
                    }
                });
            }
            return database.InsertAsync(item);
        }

        public Task<List<LogTime>> GetLogs(string stage)
        {
            return database.QueryAsync<LogTime>("SELECT * FROM [LogTime] WHERE Stage = ? ORDER BY CreatedAt", stage);
        }

        public Task<List<LogTime>> GetLogsOnlyAdjusts(string stage)
        {
            return database.QueryAsync<LogTime>("SELECT * FROM [LogTime] WHERE Stage = ? AND IsAdjust = 1 ORDER BY CreatedAt DESC", stage);
        }

        /// <summary>
        /// Blocks on .Result until the query finishes and returns null when no row has this id.
        /// </summary>
        public LogTime GetLogAdjust(int id)
        {
            return database.QueryAsync<LogTime>(String.Format("SELECT * FROM [LogTime] WHERE Id = {0}", id)).Result.FirstOrDefault();
        }

        public void RemoveOldLogsAdjustsToAlerts()
        {
            // Keeps only entries from the last five seconds: with Now at 12:00:10 the cutoff is
            // 12:00:05, so an entry created at 12:00:04 is removed and one from 12:00:06 stays.
            // ToList snapshots the matches before the removals are posted.
            foreach (var item in TimesAdjustsAlert.Where(x => x.CreatedAt < DateTimeService.Now.AddSeconds(-5)).ToList())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    lock (TimesAdjustsAlert)
                    {
                        TimesAdjustsAlert.Remove(item);
                    }
                });
            }
        }

        public void RemoveOneLogsAdjustsToAlerts(int id)
        {
            foreach (var item in TimesAdjustsAlert.Where(x => x.Id == id).ToList())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    lock (TimesAdjustsAlert)
                    {
                        TimesAdjustsAlert.Remove(item);
                    }
                });
            }
        }

        /// <summary>
        /// The collection loses every entry whatever its stage, while only the database rows of the
        /// given stage are deleted.
        /// </summary>
        public Task<int> DeleteLogs(string stage)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                lock (TimesAdjustsAlert)
                {
                    TimesAdjustsAlert.Clear();
                }
            });
            return database.ExecuteAsync("DELETE FROM [LogTime] WHERE Stage = ?", stage);
        }

        public ObservableCollection<LogTime> TimesAdjustsAlert;
    }

    public class LogTime
    {
        [PrimaryKey, AutoIncrement, Column("Id")]
        public Int32? Id { get; set; }
        public DateTime CreatedAt { get; set; }
        public TimeSpan Cronometer { get; set; }
        public string Stage { get; set; }
        public string SubStage { get; set; }
        public float Km { get; set; }
        public string TimeToIdeal { get; set; }
        public float Speed { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool IsAdjust { get; set; }
        public int AdjustValue { get; set; }
    }
}
