/*
 * Deletes or sends one stored report, keeping the local Global table in step with the server.
 * Deletion depends on connectivity and on whether the point has a server id. Sending routes the
 * point to the add or reparation service, then marks it sent or stores it again for a retry.
 */
using JalmeRio.Api;
using JalmeRio.ApiModels;
using JalmeRio.Models;
using JalmeRio.Repositories;
using JalmeRio.Services;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JalmeRio.Helpers
{
    public class ReportHelper
    {
        public static async Task DeleteSelectedReport(Global global)
        {
            if (await ApiClient.IsConnectionAvailable())
            {
                var apiId = global.Api_Id;
                // With Api_Id 0 there is no server record to look up, so only the local row is
                // removed.
                if (apiId == 0)
                {
                    GlobalRepository.Delete(global);
                }
                else
                {
                    var result = await ControleService.GetWithId(apiId.ToString());
                    if (result != null && result.Keys.Count > 0)
                    {
                        // The result is keyed by server id; when the entry for apiId has a value,
                        // that server copy is stored before the local row is deleted, and no alert
                        // is shown.
                        var res = result.FirstOrDefault(x => x.Key == apiId).Value;
                        if (res != null)
                        {
                            GlobalRepository.InsertControlePoint(res, apiId);
                            GlobalRepository.Delete(global);
                            return;
                        }
                    }
                    // Reached when the lookup gave nothing usable; the local row is kept and the
                    // user is asked to sync again.
                    Device.BeginInvokeOnMainThread(async () => { await Application.Current.MainPage.DisplayAlert("Niet gesynchroniseerd", "Deze sparing kon niet worden verwijderd. Synchroniseer opnieuw, wanneer mogelijk.", "Ok"); });
                }
            }
            else
            {
                // Offline, the local row is deleted anyway; the alert only warns that the server
                // state was not synchronized.
                GlobalRepository.Delete(global);
                Device.BeginInvokeOnMainThread(async () => { await Application.Current.MainPage.DisplayAlert("Geen netwerk", "Er is geen netwerk, waardoor de status van deze sparing niet gesynchroniseerd kon worden. Synchroniseer opnieuw, wanneer mogelijk.", "Ok"); });
            }
        }

        public static async Task<bool> SendReport(Report selectedReport)
        {
            var global = (Global)selectedReport.Model;
            var success = false;
            // Barcode reports, WithBarcode and new-point inspections all go through SendAddNew; only
            // existing-point inspections update a reparation.
            switch (global.Section)
            {
                case Section.ReportWithBarCode:
                    success = await AddService.SendAddNew(global);
                    break;
                default:
                    switch (global.InspectionType)
                    {
                        case InspectionType.WithBarcode:
                        case InspectionType.WithoutBarcodeAndNewPoint:
                            success = await AddService.SendAddNew(global);
                            break;
                        case InspectionType.WithoutBarcodeAndExistingPoint:
                            success = await ReparationService.UpdateExistingReparation(global);
                            break;
                    }
                    break;
            }
            if (success)
            {
                GlobalRepository.SetSent(global);
            }
            else
            {
                // On failure, including an InspectionType that matches no case, a null SyncState
                // becomes an empty string before the point is saved again.
                global.SyncState = global.SyncState ?? "";
                GlobalRepository.InsertOrUpdateGlobal(global);
            }
            return success;
        }
    }
}
