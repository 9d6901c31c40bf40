/*
 * Reads projects from the API as lists of ApiProjectResult, either all of them or those returned
 * for one id.
 */
using JalmeRio.Api;
using JalmeRio.ApiModels;
using JalmeRio.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalmeRio.Services
{
    public class ProjectService
    {
        public static async Task<List<ApiProjectResult>> GetAll()
        {
            var response = await ApiClient.GetAsync("service_app.php/AppInno/projecten");

            List<ApiProjectResult> result = null;

            if (response.IsSuccessStatusCode)
            {
                try
                {
                    string responseText = await response.Content.ReadAsStringAsync();

                    // An empty JSON array yields an empty list; a failed status or any read or
                    // parse exception, swallowed by the catch, yields null.
                    if (responseText.Equals("[]"))
                    {
                        return new List<ApiProjectResult>();
                    }

                    result = JsonConvert.DeserializeObject<List<ApiProjectResult>>(responseText);
                }
                catch (Exception)
                {

                }
            }
            return result;
        }

        public static async Task<List<ApiProjectResult>> GetWithId(int id)
        {
            // The id is appended to the path as a segment, e.g. id 42 requests
            // service_app.php/AppInno/projecten/42.
            var response = await ApiClient.GetAsync("service_app.php/AppInno/projecten/"+id);

            List<ApiProjectResult> result = null;

            if (response.IsSuccessStatusCode)
            {
                string responseText = await response.Content.ReadAsStringAsync();

                // Unlike GetAll, an empty array returns null here, and with no try block a
                // malformed body throws to the caller.
                if (responseText.Equals("[]"))
                {
                    return null;
                }

                result = JsonConvert.DeserializeObject<List<ApiProjectResult>>(responseText);
            }
            return result;
        }

    }
}
