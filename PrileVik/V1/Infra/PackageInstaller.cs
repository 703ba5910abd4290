using PrileVik.V1.Domain.Interfaces;
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;

namespace PrileVik.V1.Infra
{
    /// <summary>
    /// Installs a package from its manifest. The manifest at url holds the package's URL (absolute,
    /// or relative to the manifest's); the package is a zip extracted into destiny.
    /// </summary>
    public class PackageInstaller : IPackageInstaller
    {
        private readonly HttpClient client = new HttpClient();
        private PackageInstallerState state;

        public event EventHandler<int> ProgressChanged;
        public event EventHandler<PackageInstallerState> StateChanged;

        public PackageInstallerState State
        {
            get { return state; }
            private set
            {
                state = value;
                StateChanged?.Invoke(this, state);
            }
        }

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Blocks until the package is installed: Downloading (ProgressChanged 0-100), Extracting,
        /// Done; a failure sets ErrorMessage and goes to Error.
        /// </summary>
        public InstallResult Install(string url, string destiny)
        {
            ErrorMessage = null;
            // GetTempFileName creates an empty file at once. The finally below deletes it on every
            // path, including the early returns through Fail.
            var package = Path.GetTempFileName();
            try
            {
                try
                {
                    // The manifest is fetched before State changes, so a failure here goes
                    // straight from the previous state to Error, still reported as DownloadFailed.
                    var manifest = client.GetStringAsync(url).GetAwaiter().GetResult();
                    State = PackageInstallerState.Downloading;
                    // A relative package path is resolved against the manifest URL, and an
                    // absolute one replaces it. Trim drops surrounding whitespace such as a
                    // trailing newline.
                    Download(new Uri(new Uri(url), manifest.Trim()), package);
                }
                catch (Exception ex)
                {
                    return Fail(ex, InstallResult.DownloadFailed);
                }
                try
                {
                    State = PackageInstallerState.Extracting;
                    Extract(package, destiny);
                }
                catch (Exception ex)
                {
                    return Fail(ex, InstallResult.ExtractFailed);
                }
            }
            finally
            {
                // This runs before State becomes Done and after a failed stage has already set
                // Error.
                File.Delete(package);
            }
            State = PackageInstallerState.Done;
            return InstallResult.Success;
        }

        private InstallResult Fail(Exception ex, InstallResult result)
        {
            ErrorMessage = ex.Message;
            State = PackageInstallerState.Error;
            return result;
        }

        private void Download(Uri url, string file)
        {
            using (var response = client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult())
            {
                response.EnsureSuccessStatusCode();
                // Without a Content-Length header the length is 0, so only the initial 0 progress
                // is reported.
                var length = response.Content.Headers.ContentLength ?? 0;
                using (var input = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult())
                using (var output = File.Create(file))
                {
                    var buffer = new byte[81920];
                    long done = 0;
                    int read, progress = 0;
                    ProgressChanged?.Invoke(this, progress);
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        done += read;
                        // Progress is raised only when the whole percent changes. For example,
                        // 81920 bytes read of 200000 gives 40.
                        if (length > 0 && done * 100 / length != progress)
                        {
                            progress = (int)(done * 100 / length);
                            ProgressChanged?.Invoke(this, progress);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Extracts every entry under destiny, replacing files of an earlier install.
        /// </summary>
        private static void Extract(string package, string destiny)
        {
            using (var zip = ZipFile.OpenRead(package))
            {
                foreach (var entry in zip.Entries)
                {
                    var path = Path.Combine(destiny, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // Directory entries have an empty Name, so only their folder is created.
                    if (entry.Name != "")
                        entry.ExtractToFile(path, true);
                }
            }
        }
    }
}
