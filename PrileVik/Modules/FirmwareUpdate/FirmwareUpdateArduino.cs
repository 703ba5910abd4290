/*
 * Uploads a HEX sketch to a board over a serial port through ArduinoSketchUploader. Init only
 * records the file path and checks that the file exists. Start then runs the upload on a
 * background task: it closes the caller's open SerialPort so the uploader can use the same port by
 * name, and reads the file into lines, decrypting it first when an IEncDec is given. StateChanged
 * reports DeviceNotConnected, Started, Completed or Error, and the uploader's progress is
 * re-raised as ProgressChanged events.
 */
using ArduinoUploader;
using ArduinoUploader.Hardware;
using PrileVik.Modules.Crypt;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Threading.Tasks;

namespace PrileVik.Modules.FirmwareUpdate
{
	/// <summary>
	/// Flashes an Intel HEX sketch over a serial bootloader. With encDec the file is read as a DTO
	/// and its content decrypted; without it the file is read as plain Intel HEX.
	/// </summary>
	public class FirmwareUpdateArduino : IFirmwareUpdate
	{
		private string filepath;
		private string comPort;
		private readonly IEncDec encDec;
		/// <summary>
		/// Progress&lt;T&gt; posts its callbacks through the synchronization context captured at
		/// construction, so ProgressChanged runs on the constructing thread's context when that
		/// thread has one.
		/// </summary>
		private readonly Progress<double> progress;
		private readonly SerialPort serial;
		private MemoryStream firmware;

		public event EventHandler<FirmwareUpdateState> StateChanged;
		public event ProgressChangedEventHandler ProgressChanged;

		public FirmwareUpdateArduino(SerialPort serial, IEncDec encDec = null)
		{
			this.serial = serial;
			this.encDec = encDec;

			progress = new Progress<double>();
			progress.ProgressChanged += Progress_ProgressChanged;
		}

		public void Erase()
		{
			throw new NotSupportedException();
		}

		public FirmwareUpdateState Init(string filepath)
		{
			try
			{
				this.filepath = filepath;
			}
			catch
			{
				return FirmwareUpdateState.ServiceNotFound;
			}

			if (!File.Exists(filepath))
			{
				return FirmwareUpdateState.FileNotFound;
			}

			return FirmwareUpdateState.Initialized;
		}

		public void Start()
		{
			Task.Run(() =>
			{
				try
				{
					DownloadFirmware();
				}
				catch (Exception)
				{
					StateChanged?.Invoke(this, FirmwareUpdateState.Error);
					// After raising Error, the exception is rethrown inside the task, so it faults
					// that task instead of reaching the caller of Start.
					throw;
				}
			});
		}

		private void DownloadFirmware()
		{
			if (!serial.IsOpen)
			{
				StateChanged?.Invoke(this, FirmwareUpdateState.DeviceNotConnected);
				return;
			}

			// The name is saved before closing, because the uploader is given only the port name
			// and opens the port itself.
			comPort = serial.PortName;
			serial.Close();

			firmware = GetFileContent();
			var lstFirmware = new List<string>();
			using (StreamReader readerFile = new StreamReader(firmware))
			{
				while (readerFile.Peek() >= 0)
				{
					lstFirmware.Add(readerFile.ReadLine());
				}
			}

			StateChanged?.Invoke(this, FirmwareUpdateState.Started);

			var uploader = new ArduinoSketchUploader(
				new ArduinoSketchUploaderOptions()
				{
					PortName = comPort,
					ArduinoModel = ArduinoModel.Micro
				},
				progress: progress);

			uploader.UploadSketch(lstFirmware);

			StateChanged?.Invoke(this, FirmwareUpdateState.Completed);

			if (serial.IsOpen)
			{
				serial.Close();
			}
		}

		private void Progress_ProgressChanged(object sender, double e)
		{
			// Map is given the 0–1 and 0–100 ranges, and the int cast then drops any fraction, so
			// 99.7 is reported as 99.
			e = PrileVik.V2.Math.Map(e, 0, 1, 0, 100);
			ProgressChangedEventArgs args = new ProgressChangedEventArgs((int)e, null);
			ProgressChanged?.Invoke(this, args);
		}

		private MemoryStream GetFileContent()
		{
			if (encDec == null)
			{
				return new MemoryStream(File.ReadAllBytes(filepath));
			}
			// With an IEncDec, the file is a serialized DTO whose Content holds encrypted bytes;
			// the decrypted bytes are then split into lines just like a plain file.
			var dto = FirmwareUpdateModule.FileManager.Read<FirmwareUpdateFileDto>(filepath);
			return new MemoryStream(encDec.Decrypt(dto.Content));
		}
	}
}
