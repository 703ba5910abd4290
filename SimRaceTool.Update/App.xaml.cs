/*
 * Waits until no process named SimRaceTool is running, then recursively copies the files staged in
 * the roaming application data UpdateTemp folder over the application's base directory. The staged
 * folder is deleted only if every file copy succeeded. CopyFiles records failures in the static
 * copyFailed flag, which OnStartup reads after the copy returns. The first argument, parsed as a
 * boolean, decides whether the main executable is started again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace SimRaceTool.Update
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        private static bool copyFailed;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            bool restart = false;
            if (e.Args.Length > 0)
            {
                // A missing argument, or one that is not "true" or "false", leaves restart false,
                // so nothing is relaunched.
                bool.TryParse(e.Args[0], out restart);
            }

            // The process list is queried repeatedly until no SimRaceTool process remains, so its
            // files are no longer in use when copying starts.
            do
            {
            } while (Process.GetProcessesByName("SimRaceTool").Length != 0);
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string updateDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SimRaceTool", "UpdateTemp");
            if (Directory.Exists(updateDir))
            {
                CopyFiles(updateDir, baseDirectory);
                // A failed copy keeps the new files, so the next exit of the app runs the update again.
                if (!copyFailed)
                {
                    Directory.Delete(updateDir, true);
                }
            }

            if (restart)
            {
                Process.Start(Path.Combine(baseDirectory, "SimRaceTool.exe"));
            }


            Shutdown();
        }


        private static void KillProcess(string name)
        {
            Process? process = Process.GetProcesses().FirstOrDefault(o => o.ProcessName.ToUpper().Equals(name.ToUpper()));
            if (process != null)
            {
                process.Kill();
            }
        }

        private static void CopyFiles(string sourceDir, string targetDir)
        {
            Directory.CreateDirectory(targetDir);

            foreach (var item in Directory.GetFiles(sourceDir))
            {
                var copied = false;
                try
                {
                    var file = Path.GetFileName(item);
                    // Copied before the registry write, which needs rights the user may lack.
                    File.Copy(item, Path.Combine(targetDir, Path.GetFileName(item)), true);
                    copied = true;
                    // For the main executable, the staged file's version is written as
                    // DisplayVersion under the uninstall key; if that key is absent, key is null
                    // and nothing is written.
                    if (file.Equals("SimRaceTool.exe"))
                    {
                        var newVersion = FileVersionInfo.GetVersionInfo(item).FileVersion;
                        if (newVersion != null)
                        {
                            //更改注册表中的版本号
                            var registryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\SimRaceTool";
                            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryKey, true))
                            {
                                key?.SetValue("DisplayVersion", newVersion);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.LogWrite(ex);
                    // If copied is still false, File.Copy itself threw; a registry failure after a
                    // successful copy is only logged.
                    copyFailed |= !copied;
                }
            }

            // Subdirectories follow the files with a mirrored target path, so UpdateTemp\x\a.dll
            // lands in base\x\a.dll.
            foreach (string subDir in Directory.GetDirectories(sourceDir))
            {
                CopyFiles(subDir, Path.Combine(targetDir, Path.GetFileName(subDir)));
            }
        }
    }
}
