/*
 * Lists the Steam app ids installed for the current user. It reads Steam's install path from the
 * registry, collects library folders from libraryfolders.vdf, and reads the appid from each
 * appmanifest_*.acf in every library's steamapps folder. A missing Steam install, missing files
 * and unparsable files yield fewer ids rather than exceptions, and an empty list means none were
 * found. Ids are returned as strings in the order found, and duplicates are not removed. The Steam
 * folder itself is searched only if libraryfolders.vdf lists it.
 */
using Gameloop.Vdf;
using Gameloop.Vdf.Linq;
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SimRaceTool.Desktop.Utils
{
    public static class SteamGameDetector
    {
        public static List<string> GetInstalledSteamAppIds()
        {
            var installedApps = new List<string>();

        // 获取 Steam 的安装路径
            string? steamPath = Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Valve\Steam", "SteamPath", null) as string;
            // Registry.GetValue gives null when the key or value is absent, and the as-cast also
            // turns a non-string value into null.
            if (string.IsNullOrEmpty(steamPath))
            {
                // Steam 未安装
                return installedApps;
            }

            // 读取 libraryfolders.vdf 文件，获取所有库的路径
            var libraryFolders = GetLibraryFolders(steamPath);

            foreach (var library in libraryFolders)
            {
                var steamAppsPath = Path.Combine(library, "steamapps");
                if (Directory.Exists(steamAppsPath))
                {
                    // 获取 appmanifest 文件
                    var manifestFiles = Directory.GetFiles(steamAppsPath, "appmanifest_*.acf");
                    // Each manifest is parsed on its own, so one corrupt file drops only its own
                    // id.
                    foreach (var manifestFile in manifestFiles)
                    {
                        try
                        {
                            var content = File.ReadAllText(manifestFile);
                            var vdf = VdfConvert.Deserialize(content);

                            // A missing or empty appid adds nothing, whether the lookup returns
                            // null or throws into the catch below.
                            string? appId = vdf.Value["appid"]?.ToString();

                            if (!string.IsNullOrEmpty(appId))
                            {
                                installedApps.Add(appId);
                            }
                        }
                        catch
                        {
                            // 解析失败，忽略
                        }
                    }
                }
            }

            return installedApps;
        }


        /// <summary>
        /// Returns existing library paths from libraryfolders.vdf, or an empty list if the file is
        /// missing. A parse error part-way through keeps the paths already collected.
        /// </summary>
        private static List<string> GetLibraryFolders(string steamPath)
        {
            var libraryFolders = new List<string>();

            // 读取 libraryfolders.vdf
            var libraryVdfPath = Path.Combine(steamPath, "steamapps", "libraryfolders.vdf");
            if (!File.Exists(libraryVdfPath))
                return libraryFolders;

            try
            {
                var content = File.ReadAllText(libraryVdfPath);
                var vdf = VdfConvert.Deserialize(content);

                // Only numeric keys count as library entries. Each is either an object with a path
                // field or the path string itself, and paths that do not exist on disk are
                // skipped.
                if (vdf.Value is VObject)
                {
                    foreach (var item in vdf.Value.Children().Cast<VProperty>())
                    {
                        // item.Key 可能是数字，表示库的索引
                        if (int.TryParse(item.Key, out _))
                        {
                            // 获取 "path" 字段
                            var pathToken = item.Value["path"];
                            if (pathToken != null)
                            {
                                string libraryPath = pathToken.ToString();
                                if (Directory.Exists(libraryPath))
                                    libraryFolders.Add(libraryPath);
                            }
                            else
                            {
                                // 有些情况下，值直接是路径字符串
                                string libraryPath = item.Value.ToString();
                                if (Directory.Exists(libraryPath))
                                    libraryFolders.Add(libraryPath);
                            }
                        }
                    }
                }
            }
            catch
            {
                // 解析失败，忽略
            }

            return libraryFolders;
        }
    }
}
