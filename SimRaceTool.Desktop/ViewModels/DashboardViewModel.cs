/*
 * Loads the supported-games list from an embedded JSON resource on a background task, marks the
 * games whose AppID is among the installed Steam app IDs, and keeps installed games at the front
 * of Games. StartReceiver picks a GameDataReceiver by the selected game's AppID. It forwards every
 * data packet to the device manager and stores it on the DashboardServer, which serves the chosen
 * style page. IsRunning keeps StartReceiver and StopReceiver from running twice in a row.
 * GetDashboardUrl combines the host's first IPv4 address, the server port and the selected style's
 * page.
 */
using Prism.Mvvm;
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.Properties;
using SimRaceTool.Desktop.Utils;
using SimRaceTool.SDK;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Linq;

namespace SimRaceTool.Desktop.ViewModels
{
    internal class DashboardViewModel : BindableBase
    {
        public ObservableCollection<GameInfo> Games { get; } = [];

        /// <summary>
        /// Five fixed pairs of preview image and page path; GetDashboardUrl appends the selected
        /// entry's Url to the server address.
        /// </summary>
        public DashboardStyle[] Styles { get; } =
        [
            new DashboardStyle
            {
                Preview = "/Assets/dashboard_style_1.png",
                Url = "index_pc_1.html"
            },
            new DashboardStyle
            {
                Preview = "/Assets/dashboard_style_2.png",
                Url = "index_pc_2.html"
            },
            new DashboardStyle
            {
                Preview = "/Assets/dashboard_style_3.png",
                Url = "index_pc_3.html"
            },
            new DashboardStyle
            {
                Preview = "/Assets/dashboard_style_4.png",
                Url = "index_pc_4.html"
            },
            new DashboardStyle
            {
                Preview = "/Assets/dashboard_style_5.png",
                Url = "index_pc_5.html"
            }
        ];

        private GameInfo? _SelectedGame;
        public GameInfo? SelectedGame
        {
            get => _SelectedGame;
            set => SetProperty(ref _SelectedGame, value);
        }

        private DashboardStyle? _SelectedStyle;
        public DashboardStyle? SelectedStyle
        {
            get => _SelectedStyle;
            set => SetProperty(ref _SelectedStyle, value);
        }
        
        private bool _IsRunning;
        public bool IsRunning
        {
            get => _IsRunning;
            set => SetProperty(ref _IsRunning, value);
        }

        /// <summary>
        /// Worked out on every read from DeviceManager, and nothing in this class raises a change
        /// notification for it, so a binding refreshes only when something else asks.
        /// </summary>
        public bool IsConnected
        {
            get => DeviceManager.Instance.IsMotorConnected && !DeviceManager.Instance.IsBootMode;
        }

        public string LaunchMsg
        {
            // The constructor raises a change for this whenever ResourcesManager raises any
            // property change, so the formatted text is rebuilt from the current resource string.
            get => string.Format(Resources.dashboard_launch_msg, Assembly.GetExecutingAssembly().GetName().Name);
        }

        private GameDataReceiver? GameDataReceiver { get; set; }
        /// <summary>
        /// Its count is the insert position for the next installed game, which keeps installed
        /// games ahead of the rest, in JSON order.
        /// </summary>
        private readonly List<GameInfo> InstalledGames = new List<GameInfo>();
        /// <summary>
        /// The port given here is read back through DashboardServer.Port when the URL is built.
        /// </summary>
        private readonly DashboardServer DashboardServer = new DashboardServer(8080);

        public DashboardViewModel()
        {
            ResourcesManager.Instance.PropertyChanged += (o, e) =>
            {
                RaisePropertyChanged(nameof(LaunchMsg));
            };
            // LoadGames is async void, so the constructor returns at once and Games fills in
            // later.
            LoadGames();
        }

        private async void LoadGames()
        {
            await Task.Run(() =>
            {
                // Any exception ends the load quietly, leaving Games with whatever was added
                // before it.
                try
                {
                    using var sr = new StreamReader(Application.GetResourceStream(new Uri("pack://application:,,,/Assets/support_games.json")).Stream);
                    var games = JsonSerializer.Deserialize<List<GameInfo>>(sr.ReadToEnd());
                    if (games is not null)
                    {
                        var appids = SteamGameDetector.GetInstalledSteamAppIds();
                        for(var i = 0; i < games.Count; i++)
                        {
                            var game = games[i];
                            // The JSON holds bare file names; the pack prefix turns them into
                            // resource URIs the view can load.
                            game.Image = "pack://application:,,,/Assets/" + game.Image;
                            if (appids.Contains(game.AppID))
                            {
                                game.IsInstalled = true;
                                // The loop runs on a thread-pool thread, so Games is changed
                                // through the UI dispatcher.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    // Insert runs before Add, so the index is the old count: with
                                    // two installed games already placed, a third goes to index 2,
                                    // ahead of every non-installed game.
                                    Games.Insert(InstalledGames.Count, game);
                                    InstalledGames.Add(game);
                                });
                            }
                            else
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    Games.Add(game);
                                });
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            });           
        }

        public void StartServer()
        {
            DashboardServer.Start();
        }

        public void StopServer()
        {
            DashboardServer.Stop();            
        }

        public string GetDashboardUrl()
        {
            // The first IPv4 address in the returned list wins; with none, the URL falls back to
            // loopback. With no style selected the path is empty, otherwise it ends in, for
            // example, ":8080/index_pc_2.html".
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach(var ip in host.AddressList)
            {
                if(ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return $"http://{ip}:{DashboardServer.Port}/{SelectedStyle?.Url ?? ""}";
                }
            }
            return $"http://127.0.0.1:{DashboardServer.Port}/{SelectedStyle?.Url ?? ""}";
        }

        public async Task StartReceiver()
        {
            if(IsRunning)
            {
                return;
            }
            // Waiting on a one-second delay as well makes the call last at least a second, even
            // when setup finishes sooner.
            await Task.WhenAll([Task.Run(() =>
            {
                // With no game selected, nothing starts and IsRunning stays false.
                if (SelectedGame is not null)
                {
                    // An AppID not listed here creates no receiver, but IsRunning still becomes
                    // true below.
                    switch (SelectedGame.AppID)
                    {
                        case "805550":
                        case "244210":
                            GameDataReceiver = new CorsaDataReceiver();
                            break;
                        case "690790":
                            GameDataReceiver = new DR2DataReceiver();
                            break;
                        case "1692250":
                        case "2108330":
                        case "3059520":
                            GameDataReceiver = new F1DataReceiver();
                            break;
                        case "2483190":
                            GameDataReceiver = new Forza6DataReceiver();
                            break;
                        case "1551360":
                            GameDataReceiver = new Forza5DataReceiver();
                            break;
                        case "2440510":
                            GameDataReceiver = new ForzaMotorDataReceiver();
                            break;
                        case "1953520":
                            GameDataReceiver = new WrcDataReceiver();
                            break;
                        case "227300":
                            GameDataReceiver = new Ets2DataReceiver();
                            break;
                    }

                    if (GameDataReceiver is not null)
                    {
                        // Each packet goes to the device and also becomes the server's current
                        // GameData.
                        GameDataReceiver.DataReceived = data =>
                        {
                            DeviceManager.Instance.WriteGameData(data);
                            DashboardServer.GameData = data;
                        };
                        GameDataReceiver.Start();
                    }
                    // Set from the worker thread, so PropertyChanged is raised on that thread.
                    IsRunning = true;
                }
            }), Task.Delay(1000)]);
        }

        public void StopReceiver()
        {
            if (!IsRunning)
            {
                return;
            }
            GameDataReceiver?.Stop();
            // Clearing the reference makes the next StartReceiver build a fresh receiver.
            GameDataReceiver = null;
            IsRunning = false;
        }

        public void LaunchGame()
        {
            // Shell execution hands the steam: URI to whatever handler the OS has registered; with
            // no game selected, the URI ends without an ID.
            Process.Start(new ProcessStartInfo("steam://rungameid/" + SelectedGame?.AppID)
            {
                UseShellExecute = true
            });
        }
    }
}
