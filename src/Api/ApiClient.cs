/*
 * Wraps the app's HTTP traffic to the server in static helpers that share three lazily built
 * HttpClient instances: Instance for JSON calls, DownloadInstance for images and UploadInstance
 * for file uploads. Each getter runs setToken, which loads the auth token from the app's stored
 * properties when none is held and rewrites the "token" header, so a token set anywhere reaches
 * every client on its next use. GetAsync, Post and DownloadFile retry a thrown request up to three
 * more times with a two-second pause, while GetSingleResponseAsync and Put try once. Static
 * properties also carry login and project selection state, cleared together by ResetProps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using JalmeRio.Interfaces;
using JalmeRio.Models;
using Newtonsoft.Json;
using PCLStorage;
using Xamarin.Forms;

namespace JalmeRio.Api
{
    public class ApiClient
    {
        /// <summary>
        /// Each client is created on first access of its getter and then reused for the rest of the
        /// process; nothing here disposes them.
        /// </summary>
        private static System.Net.Http.HttpClient client;
        private static System.Net.Http.HttpClient downloadclient;
        private static System.Net.Http.HttpClient uploadclient;

        /// <summary>
        /// Sent as the "token" request header by setToken; when blank it is refilled from the
        /// stored "AuthToken" property.
        /// </summary>
        public static string Token { get; set; }
        public static DateTime TokenExpiredTime { get; set; }
        public static string Username { get; set; }
        public static string Password { get; set; }
        public static bool UsernameWithStar { get; set; }

        public static bool Synced { get; set; }

        public static bool SyncedSpecial { get; set; }
        public static string ChosenProject { get; set; }
        public static int ChosenProjectNumber { get; set; }
        public static string ChosenResponsible { get; set; }
        public static int ChosenResponsibleNumber { get; set; }

        public static string TicketNumber { get; set; }

        public static bool TicketRequired { get; set; }

        public static Global LastAddedGlobal { get; set; }

        /// <summary>
        /// Builds the JSON client once and reuses it. The client from DependencyService is used when
        /// it gives one; otherwise a client with a default handler is made. Base address and
        /// headers are set only on first creation.
        /// </summary>
        public static System.Net.Http.HttpClient Instance
        {
            get
            {
                if (client == null)
                {
                    var platformClient = DependencyService.Get<ICallaTraHTTPClient>().HttpClient();

                    if (platformClient != null) { 
                        client = platformClient;
                    }
                    else
                    {
                        client = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler());
                    }

                    // The trailing slash makes relative paths append to the server address, so
                    // "api/image/42" resolves to ServerAddress + "/api/image/42". It is set only
                    // at creation, so a later change to ServerAddress doesn't reach an existing
                    // client.
                    client.BaseAddress = new Uri(ServiceSettings.ServerAddress + "/");

                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/octet-stream"));
                    client.DefaultRequestHeaders.Add("User-Agent", "APP");
                }

                // Runs on every access, not only at creation, so a newly set Token replaces the
                // header on the shared client.
                setToken(client);


                return client;
            }
        }

        public static System.Net.Http.HttpClient DownloadInstance
        {
            get
            {
                if (downloadclient == null)
                {
                    // Plain client with a default handler; unlike Instance it ignores the platform
                    // client and accepts only octet-stream.
                    downloadclient = new System.Net.Http.HttpClient();

                    downloadclient.BaseAddress = new Uri(ServiceSettings.ServerAddress + "/");

                    downloadclient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/octet-stream"));
                    downloadclient.DefaultRequestHeaders.Add("User-Agent", "APP");

                }

                setToken(downloadclient);


                return downloadclient;
            }
        }

        public static void setToken(System.Net.Http.HttpClient client)
        {
            // The persisted token is used only when none is held in memory; a non-blank Token is
            // never overwritten from storage.
            if (string.IsNullOrWhiteSpace(Token) && App.Current.Properties.ContainsKey("AuthToken"))
            {
                Token = App.Current.Properties["AuthToken"].ToString();
                // Not awaited; the save runs in the background after the token is copied.
                App.Current.SavePropertiesAsync();
            }

            if (!string.IsNullOrWhiteSpace(Token))
            {
                // Headers can hold several values per name, so the old value is removed first to
                // keep exactly one token header.
                if (client.DefaultRequestHeaders.Contains("token"))
                {
                    client.DefaultRequestHeaders.Remove("token");
                    client.DefaultRequestHeaders.Add("token", Token);
                }
                else
                    client.DefaultRequestHeaders.Add("token", Token);
            }
        }

        /// <summary>
        /// Returns the response of the first call that doesn't throw, whatever its status code. If
        /// the first call throws, up to three more follow, each after a 2 s delay; for example, a
        /// throw and then a success returns after about 2 s, and four throws return null after
        /// about 6 s.
        /// </summary>
        public static async Task<System.Net.Http.HttpResponseMessage> GetAsync(string path)
        {
            System.Net.Http.HttpResponseMessage httpResponse = null;
            try
            {
                httpResponse = await ApiClient.Instance.GetAsync(path);
            } catch (Exception ex)
            {
                int times = 3;
                for (int i = 0; i < times; i++)
                {
                    await Task.Delay(2000);

                    try
                    {
                        httpResponse = await ApiClient.Instance.GetAsync(path);
                        // Setting i to times and breaking both end the loop; a throw skips them
                        // through continue.
                        i = times;
                    }
                    catch
                    {
                        continue;
                    }
                    break;
                }
            }
            return httpResponse;
        }

        /// <summary>
        /// Single attempt: any exception yields null, so callers must check for null before reading
        /// the status.
        /// </summary>
        public static async Task<System.Net.Http.HttpResponseMessage> GetSingleResponseAsync(string path)
        {
            System.Net.Http.HttpResponseMessage httpResponse = null;
            try
            {
                httpResponse = await ApiClient.Instance.GetAsync(path);
            }
            catch (Exception ex) { 
            }
            return httpResponse;
        }

        /// <summary>
        /// Sends each non-null public property of data as one multipart part named after the
        /// property: byte[] values as a stream part with file name "image.jpg", everything else as
        /// its ToString text. For example, an object with Name = "A", Photo = bytes and Note = null
        /// yields two parts, Name and Photo.
        /// </summary>
        public static async Task<System.Net.Http.HttpResponseMessage> Post(string url, object data)
        {
            Exception e = null;

            System.Net.Http.HttpResponseMessage httpResponse = null;

            System.Net.Http.MultipartFormDataContent content = new System.Net.Http.MultipartFormDataContent();


            foreach (PropertyInfo p in data.GetType().GetProperties())
            {

                if (p.GetValue(data) != null)
                {
                    if (p.PropertyType == typeof(byte[]))
                    {
                        var stream = new MemoryStream((byte[])p.GetValue(data));
                        var streamContent = new System.Net.Http.StreamContent(stream);
                        content.Add(streamContent, p.Name, "image.jpg");
                    }
                    else
                    {
                        content.Add(new System.Net.Http.StringContent(p.GetValue(data).ToString()), p.Name);
                    }
                }
            }

            try
            {
                 httpResponse = await ApiClient.Instance.PostAsync(url, content);
            }
            catch (Exception ex)
            {
                e = ex;
            }
                
            // Same retry shape as GetAsync: up to three more attempts 2 s apart, reusing the same
            // content object; the result is null if all of them throw.
            if (e != null)
            {
                int times = 3;
                for (int i = 0; i < times; i++)
                {
                    await Task.Delay(2000);

                    try
                    {
                        httpResponse = await ApiClient.Instance.PostAsync(url, content);
                        i = times;
                    }
                    catch
                    {
                        continue;
                    }
                    break;
                }
            }
            return httpResponse;
        }

        /// <summary>
        /// Serializes the whole object as UTF-8 JSON and sends it once; exceptions reach the caller
        /// through the returned task.
        /// </summary>
        public static Task<System.Net.Http.HttpResponseMessage> Put(string url, object data)
        {
           var content = new System.Net.Http.StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");

            return ApiClient.Instance.PutAsync(url, content);
        }


        /// <summary>
        /// Images are cached in LocalStorage/Cache under the last path segment plus ".jpg", e.g.
        /// "api/image/42" becomes "42.jpg". The download runs only when that file is absent;
        /// otherwise the cached file is returned. Returns null for a non-success status, an empty
        /// body, or when every attempt throws.
        /// </summary>
        public static async Task<RotationResult> DownloadFile(string path)
        {
            System.Net.Http.HttpResponseMessage response = null;

            // Completed either directly below or from a main-thread callback; the method awaits it
            // at the end, so the result comes back only after the UI thread has run Rotate.
            var tcs = new TaskCompletionSource<RotationResult>();

            // Only the last segment names the file, so paths ending in the same segment share one
            // cache entry.
            string filename = (path.Split('/').Last()) + ".jpg";

            var cacheFolder = await FileSystem.Current.LocalStorage.CreateFolderAsync("Cache", CreationCollisionOption.OpenIfExists);

            if (await cacheFolder.CheckExistsAsync(filename) == ExistenceCheckResult.NotFound)
            {

                //Download
                try
                {
                    response = await ApiClient.DownloadInstance.GetAsync(path);

                    if (response == null)
                    {
                        int times = 3;
                        for (int i = 0; i < times; i++)
                        {
                            await Task.Delay(2000);

                            try
                            {
                                response = await ApiClient.DownloadInstance.GetAsync(path);
                                i = times;
                            }
                            catch
                            {
                                continue;
                            }
                            break;
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Reached when the first request throws; it retries up to three times 2 s
                    // apart and leaves response null if all of them throw.
                    int times = 3;
                    for (int i = 0; i < times; i++)
                    {
                        await Task.Delay(2000);

                        try
                        {
                            response = await ApiClient.DownloadInstance.GetAsync(path);
                            i = times;
                        }
                        catch
                        {
                            continue;
                        }
                        break;
                    }
                }
             

            }

            string localPath = null;

            if (response == null)
            {
                // Nothing was downloaded: the file was cached already, or every attempt threw.
                if (await cacheFolder.CheckExistsAsync(filename) == ExistenceCheckResult.NotFound)
                {
                    return null;
                }

                localPath = cacheFolder.Path + "/" + filename;

                // Rotate runs on the main thread with true as its second argument, and its result
                // is given the cache path before tcs completes.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var res = DependencyService.Get<IImageRotationService>().Rotate(localPath, true);
                    res.Path = localPath;
                    tcs.SetResult(res);
                });
            }
            else if (response.IsSuccessStatusCode)
            {

                // The whole body is read into memory before anything is written, and the response
                // is disposed right after because only the bytes are needed.
                var imageBytes = await response.Content.ReadAsByteArrayAsync();
                response.Dispose();

                if (imageBytes != null && imageBytes.Length > 0)
                {
                    // ReplaceExisting overwrites any file of that name that appeared after the
                    // existence check.
                    var file = await cacheFolder.CreateFileAsync(filename, CreationCollisionOption.ReplaceExisting);

                    using var fileStream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite);

                    await fileStream.WriteAsync(imageBytes, 0, imageBytes.Count());

                    localPath = cacheFolder.Path + "/" + filename;

                    fileStream.Dispose();
                    imageBytes = null;


                    Device.BeginInvokeOnMainThread(() =>
                    {

                        var res = DependencyService.Get<IImageRotationService>().Rotate(localPath, true);

                        res.Path = localPath;

                        tcs.SetResult(res);

                    });
                }
                else
                {
                    // An empty body gives null and caches nothing, so the next call downloads
                    // again.
                    tcs.SetResult(null);
                }
            }
            else
            {
                // A non-success status also gives null without touching the cache.
                response.Dispose();
                tcs.SetResult(null);
            }

            return await tcs.Task;

        }

        /// <summary>
        /// Separate client with an emptied Accept list and no User-Agent set here; it carries only
        /// the token header.
        /// </summary>
        public static System.Net.Http.HttpClient UploadInstance
        {
            get
            {
                if (uploadclient == null)
                {

                    uploadclient = new System.Net.Http.HttpClient();

                    uploadclient.BaseAddress = new Uri(ServiceSettings.ServerAddress + "/");
                    uploadclient.DefaultRequestHeaders.Accept.Clear();
                }

                setToken(uploadclient);
                return uploadclient;
            }
        }

        /// <summary>
        /// Reads the local file fully into memory and posts it as one multipart part to api/file,
        /// with the file's last path segment as id plus the given folder and folderid in the query.
        /// Returns true only for a success status; any exception, including a missing file, returns
        /// false.
        /// </summary>
        public static async Task<bool> UploadFile(string fileName, string folder, string folderid, string memo)
        {
            try
            {
                var file = await FileSystem.Current.LocalStorage.GetFileAsync(fileName);
                using System.IO.Stream str = file.OpenAsync(PCLStorage.FileAccess.Read).Result;

                var bArray = readFileToBytes(str);

                // The content type and the "memo" header go on the file part itself, not on the
                // request.
                bArray.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("multipart/form-data");
                bArray.Headers.Add("memo", memo);

                string fileIdentifier = fileName.Split('/').Last();

                var formData = new System.Net.Http.MultipartFormDataContent();

                formData.Add(bArray); // Finally Add bytearray data to request body.


                System.Net.Http.HttpResponseMessage response =
                await UploadInstance.PostAsync("api/file?id=" + fileIdentifier + "&folder=" + folder + "&folderid=" + folderid, formData);

                bArray.Dispose();
                formData = null;

                return response.IsSuccessStatusCode;

            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// GetSingleResponseAsync yields null when the request throws; reading IsSuccessStatusCode
        /// on null then throws, and the catch returns false. The result is therefore true only when
        /// the server root answers with a success status.
        /// </summary>
        public static async Task<bool> IsConnectionAvailable()
        {
            bool connected = false;

            try
            {
                var response = await ApiClient.GetSingleResponseAsync("/");

                connected = response.IsSuccessStatusCode;

                return response.IsSuccessStatusCode;

            } catch (Exception ex)
            {
                return connected;
            }

        }

        /// <summary>
        /// Copies the stream in 16 KiB chunks until Read returns 0, then wraps the collected bytes;
        /// a 40 KiB file, for example, takes reads of 16, 16 and 8 KiB plus a final zero-length
        /// read.
        /// </summary>
        private static System.Net.Http.ByteArrayContent readFileToBytes(System.IO.Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            MemoryStream ms = new MemoryStream();
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                ms.Write(buffer, 0, read);
            }
            byte[] returnable = ms.ToArray();
            ms.Dispose();
            ms = null;
            buffer = null;
            return new System.Net.Http.ByteArrayContent(returnable);
        }


        /// <summary>
        /// Clears login and project selection state. SyncedSpecial, TicketNumber, TicketRequired,
        /// LastAddedGlobal and TokenExpiredTime keep their values, and the stored AuthToken
        /// property isn't removed, so the next setToken reloads it if it is present.
        /// </summary>
        public static void ResetProps()
        {
            Token = null;

            Synced = false;
            UsernameWithStar = false;
            Username = "";
            Password = "";
            ChosenProject = "";
            ChosenProjectNumber = 0;
            ChosenResponsible = "";
            ChosenResponsibleNumber = 0;
        }
    }
}
