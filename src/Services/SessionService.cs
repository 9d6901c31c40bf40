/*
 * Logs in against the API and, on success, keeps the session on ApiClient and persists the token,
 * username and password on the device. The token and username go into
 * Application.Current.Properties, the password into SecureStorage, and a login with a different
 * username than the stored one first calls CleanUpHelper.CleanUp. Properties are saved once at the
 * end, after all changes.
 */
using JalmeRio.Api;
using JalmeRio.ApiModels;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using JalmeRio.Helpers;
using Xamarin.Essentials;

namespace JalmeRio.Services
{
    public class SessionService
    {
        public static async Task<ApiLoginResult> Login(string username, string password) {
            var values = new {
                username, password
            };
            
            var response = await ApiClient.Post("service_app.php/AppInno/login", values);

            ApiLoginResult result = null;

            if (response.IsSuccessStatusCode)
            {
                // result stays null on a failed status, and then nothing is stored and null is
                // returned.
                result = await response.Content.ReadAsAsync<ApiLoginResult>();
            }

            if (result != null)
            {
                ApiClient.Token = result.AuthenticationToken;
                // The expiry is the local time plus one calendar month.
                ApiClient.TokenExpiredTime = DateTime.Now.AddMonths(1);
                ApiClient.Username = username;
                ApiClient.Password = password;

                if (result.Restriction)
                {
                    // UsernameWithStar is only set here, to true, when the result carries
                    // Restriction.
                    ApiClient.UsernameWithStar = true;
                }

                // The old entry is removed first because Properties.Add throws when the key
                // already exists.
                if (Application.Current.Properties.ContainsKey("AuthToken"))
                {
                    Application.Current.Properties.Remove("AuthToken");
                }

                Application.Current.Properties.Add("AuthToken", result.AuthenticationToken);

                if (Application.Current.Properties.ContainsKey("Username"))
                {
                    // In every branch any Password entry in Properties is removed and the password
                    // is written to SecureStorage instead.
                    if (Application.Current.Properties.ContainsKey("Password"))
                    {
                        Application.Current.Properties.Remove("Password");
                        await SecureStorage.SetAsync("Password", password);
                    }
                    else {
                        await SecureStorage.SetAsync("Password", password);
                    }

                    // A different user than the stored one triggers CleanUpHelper.CleanUp before
                    // the stored Username is replaced.
                    if (!username.Equals(Application.Current.Properties["Username"].ToString())){
                        CleanUpHelper.CleanUp();
                        
                        Application.Current.Properties.Remove("Username");
                        Application.Current.Properties.Add("Username", username);

                        if (Application.Current.Properties.ContainsKey("Password"))
                        {
                            Application.Current.Properties.Remove("Password");
                        }

                        await SecureStorage.SetAsync("Password", password);
                    }
                }
                else {
                    Application.Current.Properties.Add("Username", username);

                    if (Application.Current.Properties.ContainsKey("Password"))
                    {
                        Application.Current.Properties.Remove("Password");
                    }

                    await SecureStorage.SetAsync("Password", password);
                }

                await Application.Current.SavePropertiesAsync();
            }


            return result; 
        }
    }
}
