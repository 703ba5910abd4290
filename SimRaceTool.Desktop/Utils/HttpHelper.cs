/*
 * Fetches App_Version.json from the configured update URL, deserializes it into an AppVersion and
 * passes it to the callback.
 */
using Newtonsoft.Json;
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.Properties;
using System;
using System.Net.Http;
using System.Windows;

namespace SimRaceTool.Desktop.Utils
{
    internal static class HttpHelper
    {
        public static HttpClient HttpClient = new HttpClient();
        /// <summary>
        /// Callers cannot await this async void method. Any exception is caught and dropped, so a
        /// request or parse failure means the callback is never called.
        /// </summary>
        public static async void LoadAppVersion(Action<AppVersion> action)
        {
            try
            {
                var response = await HttpClient.GetAsync(Settings.Default.UpdateUrl + "App_Version.json", HttpCompletionOption.ResponseHeadersRead);
                var result = JsonConvert.DeserializeObject<AppVersion>(await response.Content.ReadAsStringAsync());
                action(result);
            }
            catch { }
        }
    }
}
