/*
 * Sends a locally recorded reparation to the API, either as a new one or as an update of an
 * existing control point. Both paths convert the Global with GlobalFactory and then let
 * ApiAddReparationHelper fill in photo bytes before posting; only the update path reads the
 * response and writes the returned point back through GlobalRepository.
 */
using JalmeRio.Api;
using JalmeRio.ApiModels;
using JalmeRio.Factories;
using JalmeRio.Helpers;
using JalmeRio.Models;
using JalmeRio.Repositories;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace JalmeRio.Services
{
    public class ReparationService
    {

        public static async Task<bool> SendNewReparation(Models.Global global)
        {
            ApiAddReparation apiAddReparation = GlobalFactory.ConvertGlobalToApiAddReparation(global);

            apiAddReparation = await ApiAddReparationHelper.CreateBytesFromPhoto(apiAddReparation);
            var response = await ApiClient.Post("service_app.php/AppInno/controlenew", apiAddReparation);
            // Success is judged only by the HTTP status; the response body is not read.
            return response.IsSuccessStatusCode;
        }

        public static async Task<bool> UpdateExistingReparation(Models.Global global)
        {
            ApiAddReparation apiAddReparation = GlobalFactory.ConvertGlobalToApiAddReparation(global);
            apiAddReparation = await ApiAddReparationHelper.CreateBytesFromPhoto(apiAddReparation);

            var response = await ApiClient.Post("service_app.php/AppInno/controles/" + global.Api_Id, apiAddReparation);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    string responseText = await response.Content.ReadAsStringAsync();

                    if (responseText.Equals("[]"))
                    {
                        return false;
                    }

                    var dictionary = JsonConvert.DeserializeObject<Dictionary<int, ApiControleResult>>(responseText);
                    // Only a response with exactly one entry is stored, using its dictionary key
                    // as the id; a parse exception is swallowed and the method still reports the
                    // HTTP status, while an empty array returns false even on success.
                    if (dictionary != null && dictionary.Count == 1)
                    {
                        foreach (var point in dictionary.Values)
                        {
                            var id = dictionary.FirstOrDefault(x => x.Value == point).Key;
                            GlobalRepository.InsertControlePoint(point, id);
                        }
                    }

                }
                catch (Exception)
                {

                }
            }
            return response.IsSuccessStatusCode;
        }
    }
}
