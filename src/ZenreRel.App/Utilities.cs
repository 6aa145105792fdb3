/*
 * Provides shared helpers for the app: loading and decrypting settings.json, forcing a window to
 * repaint while its thread is busy, downloading the firmware file at startup, and reading the app
 * version. Every settings read goes back to disk and decrypts again.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using ZenreRel.Business.Helpers;
using ZenreRel.Types;

namespace ZenreRel.App
{
    public static class Utilities
    {
        /// <summary>
        ///     This function returns the Settings file from saved json.
        ///     It will also decrypt sensitive data.
        /// </summary>
        /// <returns></returns>
        public static AppSettings GetSettings()
        {
            // The path is relative to the current directory. A missing file throws from here,
            // outside the try, so it is not rewrapped.
            var jsonSettings = File.ReadAllText("settings.json");
            if (string.IsNullOrEmpty(jsonSettings))
                throw new Exception("Unable to retrieve settings. Setting string was empty.");

            // Any failure in deserializing or decrypting, including a missing settings section, is
            // reported as malformed JSON.
            try
            {
                var settings = UtilityHelper.DeserializeJson<AppSettings>(jsonSettings);

                // Decrypt sensitive configuration values.
                // Placeholder for the settings encryption key.
                var aesHelper = new AesHelper(new byte[32]);

                settings.MqttSettings.MqttUser = aesHelper.DecryptToString(settings.MqttSettings.MqttUser);
                settings.MqttSettings.MqttPassword = aesHelper.DecryptToString(settings.MqttSettings.MqttPassword);
                settings.VconSettings.VconToken = aesHelper.DecryptToString(settings.VconSettings.VconToken);

                return settings;
            }
            catch (Exception)
            {
                throw new Exception("Unable to retrieve settings. JSON is malformed.");
            }
        }

        public static void SynchronouslyRedraw(this UIElement uiElement)
        {
            uiElement.InvalidateVisual();
            // Waiting on an empty operation at ApplicationIdle lets the dispatcher first process
            // all higher-priority queued work, including layout and rendering. The caller can then
            // keep the UI thread busy while the screen still shows its latest state.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => { })).Wait();
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => { })).Wait();
        }

        /// <summary>
        ///     This function downloads the latest firmware each time the User starts the application.
        /// </summary>
        public static void DownloadLatestFirmware(string firmwareUrl)
        {
            // Always overwrites cli\4m.full.hex under the current directory.
            var file = new FileInfo(Directory.GetCurrentDirectory() + "\\cli\\4m.full.hex");
            using (var httpClient = new HttpClient())
            using (var response = httpClient.GetAsync(firmwareUrl).Result)
            {
                // A non-success status throws before the file is created, so an earlier firmware
                // file is kept.
                response.EnsureSuccessStatusCode();

                using (var fs = response.Content.ReadAsStreamAsync().Result)
                {
                    using (var fileStream = File.Create(file.FullName))
                    {
                        fs.Seek(0, SeekOrigin.Begin);
                        fs.CopyTo(fileStream);
                    }
                }
            }
        }

        public static Version GetVersion()
        {
            try
            {
                // Returns null if there is no entry assembly, and 0.0.0 if reading the version
                // throws.
                return Assembly.GetEntryAssembly()?.GetName().Version;
            }
            catch (Exception)
            {
                return new Version(0, 0, 0);
            }
        }
    }
}
