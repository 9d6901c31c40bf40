/*
 * Sends one Global record to the server as a new control and folds the server's reply back into
 * local storage. The Global is converted to an API model, its photo is turned into bytes, and the
 * result is posted. A successful reply with exactly one entry is stored as a control point. If
 * that entry carries a code and map coordinates, the matching local barcode's map position is
 * updated. Failures are written to the record's SyncState rather than thrown.
 */
using System.Threading.Tasks;
using JalmeRio.Factories;
using JalmeRio.Api;
using JalmeRio.Helpers;
using JalmeRio.Models;
using JalmeRio.ApiModels;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using JalmeRio.Repositories;
using System;

namespace JalmeRio.Services {
    public class AddService {
        /// <summary>
        /// Returns true only when the HTTP status is successful and the body is not "[]". A parse
        /// or repository exception is stored in SyncState, but the method still returns true
        /// because the status check alone decides the final result.
        /// </summary>
        public static async Task<bool> SendAddNew(Global global) {
            var apiAddReparation = GlobalFactory.ConvertGlobalToApiAddReparation(global);
            apiAddReparation = await ApiAddReparationHelper.CreateBytesFromPhoto(apiAddReparation);
            var response = await ApiClient.Post("service_app.php/AppInno/controles", apiAddReparation);
            Dictionary<int, ApiControleResult> responseResult = null;
            if(response.IsSuccessStatusCode) {
                try {
                    var stringResponse = await response.Content.ReadAsStringAsync();
                    // An empty JSON array is taken as "nothing accepted". SyncState is marked and
                    // false is returned, even though the HTTP call succeeded.
                    if(stringResponse.Equals("[]")) {
                        global.SyncState = "[] result";
                        return false;
                    }
                    responseResult = JsonConvert.DeserializeObject<Dictionary<int, ApiControleResult>>(stringResponse);
                    // Replies with zero entries or with more than one entry are skipped without
                    // any message.
                    if(responseResult != null && responseResult.Count == 1) {
                        foreach(ApiControleResult apiControleResult in responseResult.Values) {
                            // Because the dictionary holds exactly one entry, this reverse lookup
                            // by value always gives that entry's key, which is the control id.
                            int controlId = responseResult.FirstOrDefault(x => x.Value == apiControleResult).Key;
                            GlobalRepository.InsertControlePoint(apiControleResult, controlId);
                            // The barcode is moved only when the code is non-blank and tekid, tekx
                            // and teky are all above zero. For example, tekx = 0 leaves the stored
                            // MapX and MapY unchanged.
                            if(!String.IsNullOrWhiteSpace(apiControleResult.code) && apiControleResult.tekid > 0 && apiControleResult.tekx > 0 && apiControleResult.teky > 0) {
                                var barcode = BarcodeRepository.GetBarcodeWithMapAndCode(apiControleResult.code, apiControleResult.tekid);
                                if(barcode != null) {
                                    barcode.MapX = apiControleResult.tekx;
                                    barcode.MapY = apiControleResult.teky;
                                    BarcodeRepository.Update(barcode);
                                }
                            }
                        }
                    }
                }catch(Exception ex) {
                    global.SyncState = ex.Message;
                }
            }
            // Only non-success responses reach here; the status reason phrase becomes the sync
            // message.
            if(!response.IsSuccessStatusCode) {
                global.SyncState = response.ReasonPhrase.ToString();
            }
            return response.IsSuccessStatusCode;
        }
    }
}
