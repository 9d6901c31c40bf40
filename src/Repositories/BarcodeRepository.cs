/*
 * Copies a barcode scan result from the API into the shared App.Database connection as Barcode and
 * LogBook rows, and reads those rows back by code. Add writes one Barcode row for each drawing
 * with a positive Id and one LogBook row for each logbook, and stamps logbooks with
 * ApiClient.Username. The read methods filter by code, and DeleteAll clears both tables together.
 */
using System.Collections.Generic;
using System.Linq;
using JalmeRio.ApiModels;
using JalmeRio.Models;

namespace JalmeRio.Repositories
{
    public class BarcodeRepository
    {
        public static void Add(string code, ApiBarcodeResult result)
        {
            foreach (var map in result.Tekeningen)
            {
                // Drawings with a null or non-positive Id are skipped, so no row with MapId 0
                // comes from this path.
                if(map.Id != null && map.Id > 0)
                {
                    var b = new Barcode()
                    {
                        Code = code,
                        MapId = (int)map.Id,
                        MapX = map.X == null ? 0 : (int)map.X,
                        MapY = map.Y == null ? 0 : (int)map.Y
                    };
                    App.Database.Connection.Insert(b);
                }
            }

            foreach (var logbook in result.Logboeken)
            {
                var l = new LogBook()
                {
                    Code = logbook.Code,
                    Name = logbook.Naam,
                    Barcode = code,
                    Username = Api.ApiClient.Username
                };
                App.Database.Connection.Insert(l);
            }
        }

        public static List<LogBook> GetLogBooksForBarcode(string code)
        {
            return App.Database.Connection.Query<LogBook>("SELECT * FROM LogBook WHERE Barcode = ?", code).ToList();
        }

        public static List<Barcode> GetBarcode(string code)
        {
            // Rows with MapId 0 are excluded, so this returns only barcodes placed on a drawing.
            return App.Database.Connection.Query<Barcode>("SELECT * FROM Barcode WHERE Code = ? AND MapId != 0", code).ToList();
        }

        public static Barcode GetBarcodeWithMapAndCode(string code, int mapId)
        {
            // Returns null when nothing matches, and only the first row when there are duplicates.
            return App.Database.Connection.Query<Barcode>("SELECT * FROM Barcode WHERE Code = ? AND MapId = ?", code, mapId).FirstOrDefault();
        }

        public static void Update(Barcode barcode)
        {
            App.Database.Connection.Update(barcode);
        }

        public static void DeleteAll()
        {
            // Both tables are cleared so that no logbook is left pointing at a barcode that Add
            // wrote.
            App.Database.Connection.DeleteAll<Barcode>();
            App.Database.Connection.DeleteAll<LogBook>();
        }
    }
}
