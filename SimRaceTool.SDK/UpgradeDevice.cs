/*
 * Owns the HID connection used in upgrade mode and sends queued commands one at a time.
 * SearchDevice connects to the first device matching a filter and starts the Read and Write loops,
 * which run until Device is set back to null. Write(command) only enqueues; the writer sends the
 * next command only once CurrentCommand is null, which happens when Read sees a reply starting
 * with 0x01 or the 5-second timer fires.
 */
using HidApiWarpper;
using SimRaceTool.SDK.Commands;
using SimRaceTool.SDK.Interface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Timers;

namespace SimRaceTool.SDK
{
    internal class UpgradeDevice
    {
        #region [Field]

        private static readonly Lazy<UpgradeDevice> lazy = new Lazy<UpgradeDevice>(() => new UpgradeDevice());

        public HidDevice Device;

        private readonly ConcurrentQueue<RequestCommand> Queue = new ConcurrentQueue<RequestCommand>();

        private RequestCommand CurrentCommand;

        private readonly Timer TimeoutTimer;

        public static UpgradeDevice Instance => lazy.Value;

        public List<DeviceFilter> Filters { get; } = new List<DeviceFilter>();

        /// <summary>
        /// The one-shot 5-second timer starts after each send; if it fires before a reply, the
        /// whole queue is dropped and only the current command's OnError gets 1.
        /// </summary>
        private UpgradeDevice()
        {
            TimeoutTimer = new Timer(5000);
            TimeoutTimer.Elapsed += (s, e) =>
            {
                if (CurrentCommand != null)
                {
                    Queue.Clear();
                    CurrentCommand.OnError?.Invoke(1);
                    CurrentCommand = null;
                }
            };
            // Enabled then Stop leaves the timer stopped with AutoReset off, so it runs only when
            // the writer starts it.
            TimeoutTimer.Enabled = true;
            TimeoutTimer.AutoReset = false;
            TimeoutTimer.Stop();
        }

        #endregion [Field]

        #region [Public_Method]
        public void SearchDevice()
        {
            HidDevice found = null;

            foreach (var filter in Filters)
            {
                found = DeviceHelper.FindDevice(filter.vid, filter.pid, 0xFF00, 0x01);
                if (found != null) break;
            }

            if (found != null && Device == null)
            {
                Device = found;

                Read();
                Write();

                SimApi.DeviceConnectionChanged?.Invoke(DeviceType.UPGRADE, true);
            }

            if (found == null && Device != null)
            {
                Device = null;
                Queue.Clear();

                SimApi.DeviceConnectionChanged?.Invoke(DeviceType.UPGRADE, false);
            }
        }

        public void ExitUpgradeMode()
        {
            Write(new RequestCommand(new byte[] { 0x01, 0x83, 0x00 }));
        }
        #endregion [Public_Method]

        #region [Private_Method]

        private async void Read()
        {
            while (Device != null)
            {
                var report = await Task.Run(() =>
                {
                    var buffer = new byte[0x3F];
                    Device?.ReadTimeout(buffer, 5000);
                    return buffer;
                });

                // Any report beginning with 0x01 counts as the reply to CurrentCommand; report[1]
                // goes to its Callback and the timer is stopped.
                if (report[0] == 0x01 && CurrentCommand != null)
                {
                    CurrentCommand.Callback?.Invoke(report[1]);
                    CurrentCommand = null;
                    TimeoutTimer.Stop();
                }
            }
        }

        private async void Write()
        {
            // Clearing at start drops commands queued before this connection.
            Queue.Clear();
            CurrentCommand = null;

            while (Device != null)
            {
                if (CurrentCommand != null || !Queue.TryDequeue(out var command))
                {
                    await Task.Delay(1);
                    continue;
                }

                CurrentCommand = command;

                try
                {
                    Device.Write(command.Data);
                }
                catch { }

                TimeoutTimer.Start();

                // WaitTime pauses the loop after each send, in addition to waiting for the reply.
                await Task.Delay(command.WaitTime);
            }
        }

        public void Write(RequestCommand command)
        {
            Queue.Enqueue(command);
        }
        #endregion [Private_Method]
    }
}
