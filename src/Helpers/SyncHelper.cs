using JalmeRio.ApiModels;
using JalmeRio.DB;
using JalmeRio.Interfaces;
using JalmeRio.Repositories;
using JalmeRio.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace JalmeRio.Helpers
{
    public class SyncHelper
    {
        public static async Task<List<ApiProjectResult>> SyncProjectsAndResponsibles()
        {
            var projects = await ProjectService.GetAll();
            if (projects != null)
            {
                // Local projects and responsibles are replaced in one transaction only after the
                // download; when it returns null, or an insert throws, the stored ones stay.
                App.Database.Connection.BeginTransaction();
                try
                {
                    ProjectRepository.DeleteAll();
                    ResponsibleRepository.DeleteAll();
                    foreach (var project in projects)
                    {
                        ProjectRepository.AddProject(project);
                        // Verantw must not be null, or the loop throws and the transaction is
                        // rolled back.
                        foreach (var responsible in project.Verantw)
                        {
                            ResponsibleRepository.AddResponsible(responsible, project.Id);
                        }
                    }
                    App.Database.Connection.Commit();
                }
                catch
                {
                    App.Database.Connection.Rollback();
                    throw;
                }
            }
            return projects;
        }

        /// <summary>
        /// This method gets the locations and maps(usually zip files, unless found in the database) from the api services. These zip files are stored locally and refreshed when you get to view them.
        /// </summary>
        /// <returns></returns>
        public static async Task<int> SyncLocations()
        {
            // The count includes images that already existed or failed to download, so it measures
            // images seen, not downloaded.
            var count = 0;
            var locations = await LocationService.GetLocations();
            if (locations != null)
            {
                foreach (var location in locations)
                {
                    if (!LocationRepository.Exists(location))
                    {
                        LocationRepository.AddLocation(location);
                    }
                    foreach (var floor in location.Verdiepingen)
                    {
                        int floorId = 0;
                        if (!FloorRepository.Exists(floor, location.Id))
                        {
                            floorId = FloorRepository.AddFloor(floor, location.Id);
                        }
                        else
                        {
                            floorId = FloorRepository.GetFloor(floor, location.Id).Id;
                        }

                        // One transaction per floor while awaiting downloads inside it keeps the
                        // connection in a transaction across network calls.
                        App.Database.Connection.BeginTransaction();
                        foreach (var image in floor.Images)
                        {
                            if (!ImageRepository.Exists(image))
                            {
                                try
                                {
                                    // Download errors are swallowed so one failing map does not
                                    // stop the sync; that image is retried on the next sync
                                    // because it is still missing.
                                    var result = await ImageService.GetAndDownloadMapImage(image.Id.ToString());
                                    if (result != null)
                                    {
                                        ImageRepository.AddImage(image, floorId, result.Path, result.Scale);
                                    }
                                }
                                catch (Exception) { }
                            }
                            count++;
                        }
                        App.Database.Connection.Commit();
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// This method gets the locations and maps(usually zip files, unless found in the database) one by one from the api services. These zip files are stored locally and refreshed when you get to view them.
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> SyncLocation(ApiLocationResult location)
        {
            // A null location returns false; otherwise true even when every image download failed.
            if (location != null)
            {
                if (!LocationRepository.Exists(location))
                {
                    LocationRepository.AddLocation(location);
                }
                foreach (var floor in location.Verdiepingen)
                {
                    int floorId = 0;
                    if (!FloorRepository.Exists(floor, location.Id))
                    {
                        floorId = FloorRepository.AddFloor(floor, location.Id);
                    }
                    else
                    {
                        floorId = FloorRepository.GetFloor(floor, location.Id).Id;
                    }
                    foreach (var image in floor.Images)
                    {
                        // Same per-image steps as SyncLocations, but without a transaction and
                        // without counting.
                        if (!ImageRepository.Exists(image))
                        {
                            try
                            {

                                var result = await ImageService.GetAndDownloadMapImage(image.Id.ToString());
                                if (result != null)
                                {
                                    ImageRepository.AddImage(image, floorId, result.Path, result.Scale);
                                }
                            }
                            catch { }
                        }
                    }
                }
                return true;
            }
            return false;
        }

        public static async Task<int> SyncControlePoints()
        {
            // All points, including unsent local ones, are replaced by the server list once it
            // has been fetched; when the fetch returns null they stay.
            var result = await ControleService.GetAll();
            if (result != null)
            {
                GlobalRepository.DeleteAll();
                App.Database.Connection.BeginTransaction();
                foreach (var point in result.Values)
                {
                    // Looking up the key by value costs one scan per point, and equal values would
                    // map to the first key; iterating the pairs gives each key directly.
                    var id = result.FirstOrDefault(x => x.Value == point).Key;
                    GlobalRepository.InsertControlePoint(point, id);
                }
                App.Database.Connection.Commit();

                return result.Count;
            }
            return 0;
        }

        public static async Task<int> SyncBarcodes()
        {
            // All barcodes are replaced once the new ones have been fetched; a null result leaves
            // the stored ones.
            var barcodes = await BarcodeService.GetBarcodes();
            if (barcodes != null)
            {
                BarcodeRepository.DeleteAll();
                App.Database.Connection.BeginTransaction();
                foreach (var barcode in barcodes)
                {
                    BarcodeRepository.Add(barcode.Key, barcode.Value);
                }
                App.Database.Connection.Commit();
                return barcodes.Keys.Count;
            }
            return 0;
        }

        public static async Task<int> SyncBarcodesForLocation(int id)
        {
            // This replaces all stored barcodes with those of one location, not just that
            // location's, once they have been fetched.
            var barcodes = await BarcodeService.GetBarcodesForLocation(id);
            if (barcodes != null)
            {
                BarcodeRepository.DeleteAll();
                App.Database.Connection.BeginTransaction();
                foreach (var barcode in barcodes)
                {
                    BarcodeRepository.Add(barcode.Key, barcode.Value);
                }
                App.Database.Connection.Commit();
                return barcodes.Keys.Count;
            }
            return 0;
        }
    }
}
