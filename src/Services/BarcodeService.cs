/*
 * Fetches barcode and logbook data from the server and uploads a new barcode entry. Each fetch
 * method issues one request through ApiClient and deserializes the JSON body with Newtonsoft. It
 * returns null if the status fails, if the body cannot be parsed, or, for the list calls, if the
 * body is "[]". Callers therefore cannot tell an empty server list from a failed request.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using JalmeRio.ApiModels;
using JalmeRio.Api;
using System.Collections.Generic;
using System;
using JalmeRio.Models;
using JalmeRio.Factories;
using JalmeRio.Helpers;

namespace JalmeRio.Services {
    public class BarcodeService {

        public static async Task<ApiBarcodeResult> GetBarcode(string Code) {
            // The request body is an anonymous object with a single property named Code.
            var response = await ApiClient.Post("service_app.php/AppInno/barcode", new { Code });
            ApiBarcodeResult apiBarcodeResult = null;
            if(response.IsSuccessStatusCode) {
                try {
                    // Any deserialization error is swallowed, so the caller gets null instead of
                    // an exception.
                    apiBarcodeResult = JsonConvert.DeserializeObject<ApiBarcodeResult>(await response.Content.ReadAsStringAsync());
                }catch(Exception) {

                }
            }
            return apiBarcodeResult;
        }

        public static async Task<Dictionary<string, ApiBarcodeResult>> GetBarcodes() {
            var response = await ApiClient.GetAsync("service_app.php/AppInno/barcode");
            Dictionary<string, ApiBarcodeResult> apiBarcodeResult = null;
            if(response.IsSuccessStatusCode) {
                try {
                    var result = await response.Content.ReadAsStringAsync();
                    // An empty JSON array leaves the result null rather than an empty dictionary.
                    // This differs from ControleService, which returns an empty collection in that
                    // case.
                    if(result != "[]") {
                        // Results are keyed by string, unlike the int-keyed control results.
                        apiBarcodeResult = JsonConvert.DeserializeObject<Dictionary<string, ApiBarcodeResult>>(result);
                    }
                }catch(Exception) {

                }
            }
            return apiBarcodeResult;
        }

        public static async Task<Dictionary<string, ApiBarcodeResult>> GetBarcodesForLocation(int locationId) {
            // The location id is appended as a path segment, for example id 7 gives
            // ".../barcodelocaties/7".
            var response = await ApiClient.GetAsync("service_app.php/AppInno/barcodelocaties/" + locationId);
            Dictionary<string, ApiBarcodeResult> apiBarcodeResult = null;
            if(response.IsSuccessStatusCode) {
                try {
                    var result = await response.Content.ReadAsStringAsync();
                    if(result != "[]") {
                        apiBarcodeResult = JsonConvert.DeserializeObject<Dictionary<string, ApiBarcodeResult>>(result);
                    }
                } catch(Exception) {

                }
            }
            return apiBarcodeResult;
        }

        public static async Task<List<ApiLogbooksResult>> GetLogBooks() {
            var response = await ApiClient.GetAsync("service_app.php/AppInno/logboeken");
            List<ApiLogbooksResult> apiLogbooksResult = null;
            if(response.IsSuccessStatusCode) {
                try {
                    var result = await response.Content.ReadAsStringAsync();
                    if(result != "[]") {
                        // Logbooks arrive as a JSON array, so they are parsed into a list rather
                        // than a dictionary.
                        apiLogbooksResult = JsonConvert.DeserializeObject<List<ApiLogbooksResult>>(result);
                    }
                } catch(Exception) {

                }
            }
            return apiLogbooksResult;
        }

        /// <summary>
        /// Converts the record, turns its photo into bytes, and posts it. The reply body is never
        /// read, so success means only a successful HTTP status.
        /// </summary>
        public static async Task<bool> SendAdd(Global global) {
            var apiAdd = GlobalFactory.ConvertGlobalToApiAdd(global);
            apiAdd = await ApiAddHelper.CreateBytesFromPhoto(apiAdd);
            var response = await ApiClient.Post("service_app.php/AppInno/add", apiAdd);
            return response.IsSuccessStatusCode;
        }
    }
}
