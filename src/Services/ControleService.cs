/*
 * Reads controls and control images from the server. Each method issues one GET through ApiClient.
 * A successful "[]" body gives an empty dictionary, while a failed status or unparseable body
 * gives null, so callers can tell "no controls" apart from "request failed". Control results are
 * keyed by integer control id.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using JalmeRio.ApiModels;
using JalmeRio.Api;
using System.Collections.Generic;
using System;

namespace JalmeRio.Services {
    public class ControleService {
        public static async Task<Dictionary<int, ApiControleResult>> GetAllWithTekId(string tekId) {
            // tekId is appended as-is as the query value, for example "12" gives
            // "controlenew?tekid=12".
            var response = await ApiClient.GetAsync("service_app.php/AppInno/controlenew?tekid=" + tekId);
            Dictionary<int, ApiControleResult> controleResults = null;
            if(response.IsSuccessStatusCode) {
                try {
                    string result = await response.Content.ReadAsStringAsync();
                    // This early return gives a non-null empty dictionary, so an empty list is
                    // kept separate from the null that means failure.
                    if(result.Equals("[]")) {
                        return new Dictionary<int, ApiControleResult>();
                    }
                    controleResults = JsonConvert.DeserializeObject<Dictionary<int, ApiControleResult>>(result);
                }catch(Exception) {

                }
            }
            return controleResults;
        }
        public static async Task<Dictionary<int, ApiControleResult>> GetAll() {
            var response = await ApiClient.GetAsync("service_app.php/AppInno/controles");
            Dictionary<int, ApiControleResult> controleResults = null;
            if(response.IsSuccessStatusCode) {
                try {
                    string result = await response.Content.ReadAsStringAsync();
                    if(result.Equals("[]")) {
                        return new Dictionary<int, ApiControleResult>();
                    }
                    controleResults = JsonConvert.DeserializeObject<Dictionary<int, ApiControleResult>>(result);
                } catch(Exception) {

                }
            }
            return controleResults;
        }

        public static async Task<Dictionary<int, ApiControleResult>> GetWithId(string id) {
            // The id is a string path segment, yet the reply is still a dictionary keyed by int,
            // the same shape as GetAll.
            var response = await ApiClient.GetAsync("service_app.php/AppInno/controles/" + id);
            Dictionary<int, ApiControleResult> controleResults = null;
            if(response.IsSuccessStatusCode) {
                try {
                    string result = await response.Content.ReadAsStringAsync();
                    if(result.Equals("[]")) {
                        return new Dictionary<int, ApiControleResult>();
                    }
                    controleResults = JsonConvert.DeserializeObject<Dictionary<int, ApiControleResult>>(result);
                }catch(Exception) {

                }
            }
            return controleResults;
        }

        /// <summary>
        /// Returns the raw response bytes of the image, or null when the status fails or reading
        /// the body throws.
        /// </summary>
        public static async Task<byte[]> GetImageWithId(int imageId) {
            var response = await ApiClient.GetAsync("service_app.php/AppInno/controlenewimage/" + imageId);
            byte[] responseResult = null;
            if(response.IsSuccessStatusCode) {
                try {
                    responseResult = await response.Content.ReadAsByteArrayAsync();
                }catch(Exception) {

                }
            }
            return responseResult;
        }
    }
}
