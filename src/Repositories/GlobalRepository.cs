/*
 * Persists Global control-point records in the shared database and manages their send state.
 * InsertOrUpdateGlobal stamps the current username and time, then inserts when Id is 0 and updates
 * otherwise. SetReadyToSend and SetNotReadyToSend change the flags and save through that method,
 * while SetSent deletes the row. Queries select by project, drawing, follow number, barcode or
 * drawing position. The send queues return only the current user's edited, unsent rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalmeRio.Api;
using JalmeRio.ApiModels;
using JalmeRio.Factories;
using JalmeRio.Models;

namespace JalmeRio.Repositories
{
    public class GlobalRepository
    {
        public static Global InsertOrUpdateGlobal(Global global)
        {
            global.UserName = ApiClient.Username;
            global.Modified = DateTime.Now;

            //Insert
            if (global.Id == 0)
            {
                App.Database.Connection.Insert(global);
            }
            //Update
            else
            {
                App.Database.Connection.Update(global);
            }

            // The instance passed in is returned, now carrying the username and modification time.
            return global;
        }

        public static void InsertControlePoint(ApiControleResult controle, int apiId)
        {
            var global = GlobalFactory.ConvertApiControleResultToGlobal(controle, apiId);
            global.UserName = ApiClient.Username;
            global.Modified = DateTime.Now;
            // Points imported from the API start unedited, so both send queues skip them until
            // they are saved with IsEdited set.
            global.IsEdited = false;

            App.Database.Connection.Insert(global);
        }

        public static Global GetWithApiId(int id)
        {
            return App.Database.Connection.Query<Global>("SELECT * FROM Global WHERE Api_Id = ?", id).FirstOrDefault();
        }

        public static List<Global> GetAllWithProject(string project)
        {
            return App.Database.Connection.Query<Global>("SELECT * FROM Global WHERE ProjectNaam = ?", project).ToList();
        }

        public static List<Global> GetAllWithProjectAndForImage(string project, int tekeningId)
        {
            return App.Database.Connection.Query<Global>("SELECT * FROM Global WHERE ProjectNaam = ? AND TekeningId = ?", project, tekeningId).ToList();
        }

        public static Global GetControlePointWithFollowNumber(int followNumber, string project)
        {
            return App.Database.Connection.Query<Global>("SELECT * FROM Global WHERE VolgNummer = ? AND ProjectNaam = ?", followNumber, project).FirstOrDefault();
        }

        public static List<Global> GetControlePointsWithBarcode(string barcode)
        {
            return App.Database.Connection.Query<Global>("SELECT * FROM Global WHERE BarCode = ?", barcode).ToList();
        }

        public static Global GetGlobalByPointAndBarcode(int mapId, int x, int y, string code)
        {
            // All four values must match. A point at the same position under a different barcode
            // is not found.
            return App.Database.Connection.Query<Global>("SELECT * FROM Global WHERE TekeningId = ? AND TekeningX = ? AND TekeningY = ? AND BarCode = ?", mapId, x, y, code).FirstOrDefault();
        }

        public static void SetSent(Global global)
        {
            // A sent record is removed rather than flagged, so rows never reach IsSent = 1 through
            // this method.
            Delete(global);
        }

        public static void SetReadyToSend(Global global)
        {
            global.IsSent = false;
            global.IsReadyToSend = true;

            InsertOrUpdateGlobal(global);
        }

        public static void SetNotReadyToSend(Global global)
        {
            global.IsSent = false;
            global.IsReadyToSend = false;

            InsertOrUpdateGlobal(global);
        }

        public static List<Global> GetAllNotSent()
        {
            // Unlike GetAllReadyToSend, this does not require IsReadyToSend, so it also lists
            // edited points the user has not marked ready.
            return App.Database.Connection.Query<Global>("SELECT * FROM Global WHERE Username = ? AND IsSent = 0 AND IsEdited = 1", ApiClient.Username).ToList();
        }

        public static List<Global> GetAllReadyToSend()
        {
            return App.Database.Connection.Query<Global>("SELECT * FROM Global WHERE Username = ? AND IsSent = 0 AND IsReadyToSend = 1 AND IsEdited = 1", ApiClient.Username).ToList();
        }

        public static int Delete(Global global)
        {
            // Deletes by the record's Id and returns the number of rows removed, which is 0 when
            // none match.
            return App.Database.Connection.Delete<Global>(global.Id);
        }

        public static void DeleteAll()
        {
            App.Database.Connection.DeleteAll<Global>();
        }
    }
}
