/*
 * Downloads the update archive into an UpdateTemp folder under the user's application data and
 * extracts it in place, reporting progress and phase to callbacks. Update runs Download and then
 * Unzip with one cancellation token, and each phase fills half of a 0–100 progress range. Stop
 * cancels that token. On any failure the folder is deleted, so a surviving folder means a finished
 * extraction, which App.OnExit uses to launch the updater.
 */
using Newtonsoft.Json.Linq;
using SimRaceTool.Desktop.Properties;
using SimRaceTool.Desktop.Utils;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Threading;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace SimRaceTool.Desktop.ViewModels
{
    internal class AppUpdateViewModel
    {
        /// <summary>
        /// Both phases share this path; its parent folder is the extraction target and is what the
        /// failure path deletes.
        /// </summary>
        private readonly string UpdateFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SimRaceTool", "UpdateTemp", "Update.zip");
        private CancellationTokenSource CTS;
        /// <summary>
        /// state 1 means downloading and 2 means extracting; complete 0 means success and 1 means
        /// failure or cancellation. Example: an unzip fraction of 0.4 reports 50 + 20 = 70. The old
        /// token source is disposed so a repeated call starts with a fresh, uncancelled token.
        /// </summary>
        public async void Update(Action<double> progress, Action<int> state, Action<int> complete)
        {
            CTS?.Dispose();
            CTS = null;
            CTS = new CancellationTokenSource();
            try
            {
                state(1);
                await Download((p) =>
                {
                    progress(50 * p);
                }, CTS.Token);

                state(2);
                await Unzip((p) =>
                {
                    progress(50 + 50 * p);
                }, CTS.Token);
                complete(0);
            }
            catch
            {

                // Cancellation from Stop also arrives here as an exception, so a stopped update
                // removes its partial files and reports 1.
                string dir = Path.GetDirectoryName(UpdateFile);
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
                complete(1);
            }

        }
        private async Task Download(Action<double> progress, CancellationToken token)
        {
            string dir = Path.GetDirectoryName(UpdateFile);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // ResponseHeadersRead returns once headers arrive, so the body streams to disk in
            // chunks; UpdateUrl must end with a separator because the file name is appended
            // directly.
            HttpResponseMessage response = await HttpHelper.HttpClient.GetAsync(Settings.Default.UpdateUrl + "Update.zip", HttpCompletionOption.ResponseHeadersRead, token);
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadAsStreamAsync(token);
            using (content)
            using (FileStream writeStream = new FileStream(UpdateFile, FileMode.Create))
            {
                HttpContentHeaders headers = response.Content.Headers;
                long? totalLength = headers.ContentLength;
                if (headers.ContentLength == null)
                {
                    headers.ContentLength = totalLength;
                }

                int totalRead = 0;
                int read = 0;
                var buffer = new byte[1024 * 1024];
                while ((read = await content.ReadAsync(buffer, token)) > 0)
                {
                    await writeStream.WriteAsync(buffer.AsMemory(0, read), token);
                    totalRead += read;
                    // Without a Content-Length the fraction cannot be computed, so no download
                    // progress is reported.
                    if (totalLength > 0)
                    {
                        progress((double)totalRead / totalLength.Value);
                    }
                    await Task.Delay(1, token);
                }
            }
        }

        private async Task Unzip(Action<double> progress, CancellationToken token)
        {
            string tempDir = Path.GetFullPath(Path.GetDirectoryName(UpdateFile));
            // The trailing separator makes the prefix test reject sibling folders such as
            // UpdateTemp2.
            string tempDirPrefix = tempDir.EndsWith(Path.DirectorySeparatorChar) ? tempDir : tempDir + Path.DirectorySeparatorChar;
            using FileStream fileStream = File.OpenRead(UpdateFile);
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            using var zipStream = new ZipInputStream(fileStream);
            ZipEntry file;
            while ((file = zipStream.GetNextEntry()) != null)
            {
                // GetFullPath resolves entries like "../x.dll" to a path outside the prefix, which
                // throws and sends Update down its failure path.
                string filePath = Path.GetFullPath(Path.Combine(tempDir, file.Name));
                if (!filePath.StartsWith(tempDirPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidDataException($"Archive entry '{file.Name}' is outside the target directory.");
                }
                if (file.IsDirectory)
                {
                    Directory.CreateDirectory(filePath);
                    continue;
                }
                string dir = Path.GetDirectoryName(filePath);
                if (!(string.IsNullOrEmpty(dir) || Directory.Exists(dir)))
                {
                    Directory.CreateDirectory(dir);
                }
                using (var writer = File.Create(filePath))
                {
                    var buffer = new byte[8192];
                    int bytesRead = 0;
                    while ((bytesRead = await zipStream.ReadAsync(buffer.AsMemory(0, buffer.Length), token)) > 0)
                    {
                        await writer.WriteAsync(buffer.AsMemory(0, bytesRead), token);
                        // Progress is the read position in the compressed archive, so it tracks
                        // archive bytes consumed rather than bytes written.
                        progress((double)fileStream.Position / fileStream.Length);
                    }
                }
            }
            // The archive is closed before deletion because the open stream would otherwise hold
            // the file until the using scope ends.
            fileStream.Close();
            File.Delete(UpdateFile);
        }

        /// <summary>
        /// Cancels the awaits that use the token; Update then deletes the folder and reports
        /// completion code 1.
        /// </summary>
        public void Stop()
        {
            CTS?.Cancel();
        }
    }
}
