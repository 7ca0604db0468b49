/*
 * Keeps Pc records in a SQLite file named CronoDb.db3 inside the given folder and finds the ones
 * nearest to a GPS position. The constructor blocks until the Pc table exists. GetNearPcs blocks
 * on reading every row, sets each row's distance from the position, sorts by it in ascending order
 * and keeps the first top entries. PcExtended adds that distance and an IsInside test against its
 * tolerance.
 */
using System.IO;
using System.Collections.Generic;
using Xamarin.Forms;
using Crono.Db;
using System.Threading.Tasks;
using TalvaLio.Common.Models;
using Rabbit2.Services;
using Rabbit2.Services.Helpers;
using Rabbit2.Services.Models;
using System.Linq;

namespace Crono.Db
{
    public class CronoDb
    {
        readonly SQLite.SQLiteAsyncConnection database;

        public CronoDb(string dbPath)
        {
            database = new SQLite.SQLiteAsyncConnection(Path.Combine(dbPath, "CronoDb.db3"), true);
            // Wait blocks the constructor until the table exists, so later queries never run
            // against a missing table.
            database.CreateTableAsync<Pc>().Wait();
        }

        public Task<int> AddPcsAsync(List<Pc> list)
        {
            // With runInTransaction set to true, the whole list is inserted in one transaction.
            return database.InsertAllAsync(list, true);
        }

        public Task<List<Pc>> GetPcs()
        {
            return database.QueryAsync<Pc>("SELECT * FROM [Pc]");
        }

        public Task<List<PcExtended>> GetTodayPcs()
        {
            
            // No WHERE clause, so every stored Pc row is returned, whatever its date.
            return database.QueryAsync<PcExtended>("SELECT * FROM [Pc]");
        }

        public Task<int> DeletePcs()
        {
            return database.ExecuteAsync("DELETE FROM [Pc]");
        }

        public List<PcExtended> GetNearPcs(GpsPositon e, int top)
        {
            var pcs = GetTodayPcs().Result;

            foreach (PcExtended pc in pcs)
            {
                double distanceInMeters = Maths.CalcDistanceInMeters(e.Latitude, e.Longitude, pc.Latitude, pc.Longitude);
                pc.Distance = distanceInMeters;
            }

            // If top is larger than the number of rows, Take returns all of them.
            return pcs.OrderBy(x => x.Distance).Take(top).ToList();
        }
    }

    public class PcExtended : Pc
    {
        public double Distance { get; set; }

        public bool IsInside
        {
            get
            {
                // Distance is divided by 1000 before the comparison, so with 1500 and a tolerance
                // of 2 the result is true.
                return (Distance / 1000) <= RadioTolerance;
            }
        }
    }
}
