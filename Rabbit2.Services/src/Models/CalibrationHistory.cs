/*
 * Keeps a list of calibration snapshots and stores it as encrypted JSON in a file under the app's
 * root directory. SaveData serializes the whole object, encrypts the text and writes it. LoadData
 * reverses those steps, and it falls back to an empty history when the file is missing, cannot be
 * read or parses to null. AddActualRs appends a snapshot of the current correction factors from
 * AppSettings, trims the oldest non-favorite entries and saves straight away.
 */
using Newtonsoft.Json;
using Rabbit2.Services.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace Rabbit2.Services.Models
{
    public class CalibrationHistory
    {
        private const string filename = "CalHist.txt";

        /// <summary>
        /// This is a public field so that Json.NET writes and restores it with the object. Entries
        /// stay in the order they were added, oldest first, which AddActualRs depends on when it
        /// trims.
        /// </summary>
        public List<CalibrationLog> logs;

        public CalibrationHistory()
        {
            this.logs = new List<CalibrationLog>();
        }

        public void SaveData()
        {
            var file = CrossSystemIO.Instance.PathCombineWithRootDir(filename);
            var settings = new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Auto };
            string json = JsonConvert.SerializeObject(this, settings);
            var encrypted = EncDecService.Instance.Encrypt(json);
            CrossSystemIO.Instance.FileWriteAllText(file, encrypted);
        }

        internal static CalibrationHistory LoadData()
        {
            var file = CrossSystemIO.Instance.PathCombineWithRootDir(filename);
            CalibrationHistory history = new CalibrationHistory();
            if (CrossSystemIO.Instance.FileExists(file))
            {
                string encrypted = CrossSystemIO.Instance.FileReadAllText(file);
                try
                {
                    var decrypted = EncDecService.Instance.Decrypt(encrypted);
                    var settings = new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Auto };
                    var loaded = JsonConvert.DeserializeObject<CalibrationHistory>(decrypted, settings);
                    if (loaded != null)
                        history = loaded;
                }
                catch
                {

                }
            }
            return history;
        }

        public static CalibrationLog GetActualRs(string prefix)
        {
            var now = DateTimeService.Now;
            return new CalibrationLog()
            {
                CreatedAt = now,
                Name = prefix + " " + now.ToString("dd/MM HH:mm"),
                R_GPS_KM = AppSettings.RGpsKm,
                R_GPS_MPH = AppSettings.RGpsMile,
                R_RB_S1 = AppSettings.RRabbitBoxS1,
                R_RB_S2 = AppSettings.RRabbitBoxS2,
                R_RT_S1 = AppSettings.RRabbitTestS1,
                R_RT_S2 = AppSettings.RRabbitTestS2,
            };
        }

        public static CalibrationLog GetFactoryRs()
        {
            // This is a fixed baseline dated 1900-01-01. Every factor is 1 except the miles one,
            // which is 0.62137 (miles per km).
            var originalDate = new System.DateTime(1900, 01, 01);
            return new CalibrationLog()
            {
                CreatedAt = originalDate,
                Name = "Original",
                R_GPS_KM = 1m,
                R_GPS_MPH = 0.62137m,
                R_RB_S1 = 1m,
                R_RB_S2 = 1m,
                R_RT_S1 = 1m,
                R_RT_S2 = 1m,
            };
        }

        public void AddActualRs(string prefix)
        {
            this.logs.Add(GetActualRs(prefix));

            // Only non-favorites count toward the cap of 20, and favorites are never removed.
            // Because the list is oldest first, First() is the oldest non-favorite: 21
            // non-favorites after the add means one removal, and 20 means none.
            var notFavorites = this.logs.Where(l => !l.IsFavorite).ToList();

            while(notFavorites.Count > 20)
            {
                var log = notFavorites.First();
                this.logs.Remove(log);
                notFavorites.Remove(log);
            }

            SaveData();
        }
    }
}
