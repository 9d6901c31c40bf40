/*
 * Downloads the location list from the API and deserializes it into ApiLocationResult objects.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalmeRio.ApiModels;
using JalmeRio.Api;
using JalmeRio.Models;
using Newtonsoft.Json;

namespace JalmeRio.Services
{
    public class LocationService
    {
        public static async Task<List<ApiLocationResult>> GetLocations()
        {
            var response = await ApiClient.GetAsync("service_app.php/AppInno/locaties");

            List<ApiLocationResult> result = null;

            if (response.IsSuccessStatusCode)
            {
                try
                {
                    string responseText = await response.Content.ReadAsStringAsync();

                    // A literal "[]" body gives an empty list, whereas a failed status or a read
                    // or parse exception, which the catch swallows, leaves result null, so callers
                    // must handle both.
                    if (responseText.Equals("[]"))
                    {
                        return new List<ApiLocationResult>();
                    }

                    result = JsonConvert.DeserializeObject<List<ApiLocationResult>>(responseText);
                }
                catch (Exception)
                {

                }
            }
            return result;
        }
    }
}
