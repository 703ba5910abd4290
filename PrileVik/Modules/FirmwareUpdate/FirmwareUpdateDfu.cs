/*
 * Flashes firmware to a USB DFU device found by vendor and product id. Init asks the connected
 * IDevice to enter update mode, waits, and opens the first matching DFU interface. It then parses
 * the HEX file, decrypting a DTO's content when an IEncDec is given. Only after all of that
 * succeeds does it subscribe to the interface's error and progress events; each failure returns
 * its own FirmwareUpdateState and closes the interface if it was already open. Start raises
 * Started, then downloads on a background task and sends the exit sequence, with Completed raised
 * by the progress handler at 100 percent.
 */
using DeviceProgramming.Dfu;
using DeviceProgramming.FileFormat;
using DeviceProgramming.Memory;
using LibUsbDotNet;
using PrileVik.Modules.Crypt;
using PrileVik.Modules.Device;
using PrileVik.Modules.Message;
using PrileVik.Modules.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PrileVik.Modules.FirmwareUpdate
{
	public class FirmwareUpdateDfu : IFirmwareUpdate
	{
		private readonly IDevice device;
		private LibUsbDfu.Device dfu;
		private readonly int vid;
		private readonly int pid;
		private string filepath;
		private RawMemory firmware;
		private readonly IEncDec encDec;

		public event ProgressChangedEventHandler ProgressChanged;
		public event EventHandler<FirmwareUpdateState> StateChanged;

		public FirmwareUpdateDfu(IDevice device, int vid, int pid, IEncDec encDec = null)
		{
			this.device = device;
			this.vid = vid;
			this.pid = pid;
			this.encDec = encDec;
		}

		public FirmwareUpdateState Init(string filepath)
		{
			try
			{
				InitDfu();
				// The pause gives the device time to act on the update-mode command before
				// OpenFirst searches for it.
				Thread.Sleep(500);
			}
			catch (Exception)
			{
				return FirmwareUpdateState.InterfaceInitFail;
			}

			try
			{
				this.filepath = filepath;
				dfu = LibUsbDfu.Device.OpenFirst(UsbDevice.AllDevices, vid, pid);
			}
			catch (Exception)
			{
				return FirmwareUpdateState.ServiceNotFound;
			}

			// A null result means no device with this vid and pid was found; a thrown exception is
			// reported separately as ServiceNotFound.
			if (dfu == null)
			{
				return FirmwareUpdateState.InterfaceNotFound;
			}

			if (!File.Exists(filepath))
			{
				dfu.Close();
				return FirmwareUpdateState.FileNotFound;
			}

			try
			{
				firmware = GetFirmware();
			}
			catch (Exception)
			{
				dfu.Close();
				return FirmwareUpdateState.FileParseError;
			}

			dfu.DeviceError += Device_DeviceError;
			dfu.DownloadProgressChanged += Device_DownloadProgressChanged;

			return FirmwareUpdateState.Initialized;
		}

		public void InitDfu()
		{
			device?.Send(new MessageDto
			{
				Type = MessageType.Command,
				Command = new MessageCommandDto
				{
					Type = MessageCommandType.InitUpdateMode
				}
			});
		}

		public void Erase()
		{
			dfu.Dnload(0, new byte[] { 0x41 });
			// The two GetStatus calls are checked against different states, first busy and then
			// download-idle. A mismatch is only written to the console and does not stop the
			// caller.
			if (dfu.GetStatus().State != State.dfuDNBUSY)
			{
				Console.WriteLine("Erase failed");
			}

			if (dfu.GetStatus().State != State.dfuDNLOAD_IDLE)
			{
				Console.WriteLine("Erase failed");
			}
		}

		public void ExitDfu()
		{
			try
			{
				// This sends the address, then a zero-length download, and expects the manifest
				// state. Any exception is caught and logged, so a failure here never raises Error.
				SetAddress(0x08000000);
				dfu.Dnload(0, new byte[0]);
				if (dfu.GetStatus().State != State.dfuMANIFEST)
				{
					Console.WriteLine("Reset failed");
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Erro ao resetar o dispositivo: " + e.Message);
			}
		}

		public void Start()
		{
			StateChanged?.Invoke(this, FirmwareUpdateState.Started);
			Task.Run(() =>
			{
				try
				{
					// Both dfu and firmware come from a successful Init. If Init did not succeed,
					// these may be unset or closed, and the resulting exception is caught below
					// and reported as Error.
					dfu.DownloadFirmware(firmware);
					ExitDfu();
				}
				catch (Exception)
				{
					StateChanged?.Invoke(this, FirmwareUpdateState.Error);
				}
			});
		}

		private void SetAddress(uint address)
		{
			// BitConverter uses the machine's byte order, so the four address bytes follow the
			// leading byte in that order.
			var binAddress = BitConverter.GetBytes(address);
			var data = new List<byte> { 0x21 };
			data.AddRange(binAddress);
			dfu.Dnload(0, data.ToArray());
			if (dfu.GetStatus().State != State.dfuDNBUSY)
			{
				Console.WriteLine("Set address failed");
			}

			if (dfu.GetStatus().State != State.dfuDNLOAD_IDLE)
			{
				Console.WriteLine("Set address failed");
			}
		}

		private RawMemory GetFirmware()
		{
			if (encDec != null)
			{
				var dto = FirmwareUpdateModule.FileManager.Read<FirmwareUpdateFileDto>(filepath);
				return HexParser.Parse(new StreamReader(new MemoryStream(encDec.Decrypt(dto.Content))));
			}
			return IntelHex.ParseFile(filepath);
		}

		private void Device_DeviceError(object sender, ErrorEventArgs e)
		{
			StateChanged?.Invoke(this, FirmwareUpdateState.Error);
		}

		private void Device_DownloadProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			ProgressChanged?.Invoke(this, e);

			// Completed fires when progress reaches exactly 100, which can happen before ExitDfu
			// runs in Start's task.
			if (e.ProgressPercentage == 100)
			{
				StateChanged?.Invoke(this, FirmwareUpdateState.Completed);
			}
		}
	}
}
