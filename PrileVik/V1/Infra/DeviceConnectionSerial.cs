/*
 * Keeps a serial link to a USB device alive from a background task. Start launches a loop that
 * runs once per second. While the status is Disconnected, the loop calls Connect, which lists
 * serial ports through WMI (falling back to bare port names), keeps those whose VID/PID match
 * DeviceIDs (or every port when DeviceIDs is null), opens each in turn and runs the ConnectRequest
 * handshake. While Connected, the loop only checks that the port is still open. SendRequest writes
 * a message the message serializes itself and, on the caller's thread, reads back either one text
 * line or bytes fed to the decoder, then lets the request deserialize the reply.
 */
using PrileVik.Modules.Decoder;
using PrileVik.V1.Domain.DTOs;
using PrileVik.V1.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace PrileVik.V1.Infra
{
    public class DeviceConnectionSerial<DataType> : IDeviceConnection<DataType>, IDisposable
    {
        private static string TAG = "DeviceConnectionSerial";
        private readonly SerialPort serial;
        private CommunicationStatus status;
        private Task task;
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// When null, replies are read as one newline-terminated line encoded to UTF-8 bytes;
        /// otherwise bytes go one at a time to the decoder until it reports a complete frame.
        /// </summary>
        private IDecoder decoder;

        public CommunicationStatus Status
        {
            get => status;
            // Raises StatusChanged on every assignment, even an unchanged value, and from the
            // polling task's thread as well as callers'; a successful Connect sets Connected and
            // then ConnectionTask sets it again, so the event fires twice.
            protected set
            {
                status = value;
                StatusChanged?.Invoke(this, status);
            }
        }

        public string DeviceName { get; set; }

        /// <summary>
        /// Passes straight through to SerialPort.PortName; Connect overwrites it with the port it
        /// selects.
        /// </summary>
        public string Port
        {
            get => serial.PortName;
            set => serial.PortName = value;
        }

        public string Guid { get; set; }

        public UsbDeviceIdsDTO[] DeviceIDs { get; set; }
        public event EventHandler<DataType> DataChanged;
        public event EventHandler<CommunicationStatus> StatusChanged;

        /// <summary>
        /// Handshake run right after a port opens; Connect counts a port as connected only when
        /// this is set and returns true, so with no delegate no port is ever accepted.
        /// </summary>
        public ConnectionRequest ConnectRequest { get; set; }

        /// <summary>
        /// vid and pid are hex strings, e.g. "1A2B" becomes 6699; both must be non-empty to build
        /// DeviceIDs, otherwise it stays null and Connect tries every port; text that is not hex
        /// throws FormatException from here.
        /// </summary>
        public DeviceConnectionSerial(SerialPort serial, string vid = "", string pid = "", IDecoder decoder = null)
        {
            this.serial = serial;
            this.decoder = decoder;
            // The 500 ms timeouts make ReadLine/ReadByte/Write throw TimeoutException instead of
            // waiting indefinitely; the link runs at 115200 baud with DTR asserted.
            serial.ReadTimeout = 500;
            serial.WriteTimeout = 500;
            serial.BaudRate = 115200;
            serial.DtrEnable = true;

            if (vid != "" && pid != "")
            {
                DeviceIDs = new UsbDeviceIdsDTO[] { new UsbDeviceIdsDTO() { Vid = Convert.ToInt32(vid, 16), Pid = Convert.ToInt32(pid, 16) } };
            }


        }

        /// <summary>
        /// Accepts several VID/PID pairs; a null array means any port is tried.
        /// </summary>
        public DeviceConnectionSerial(SerialPort serial, UsbDeviceIdsDTO[] deviceIDs, IDecoder decoder = null)
        {
            this.serial = serial;
            this.decoder = decoder;
            serial.ReadTimeout = 500;
            serial.WriteTimeout = 500;
            serial.BaudRate = 115200;
            serial.DtrEnable = true;
            DeviceIDs = deviceIDs;
        }

        public void Start()
        {
            Config.Log.Info(TAG, "Iniciando a conexão serial");
            // A new polling task is only created when none exists or the previous one has
            // finished, so repeated Start calls do not run parallel loops.
            if (task == null || task.IsCompleted)
            {
                cancellationTokenSource = new CancellationTokenSource();
                task = Task.Run(() => { ConnectionTask(cancellationTokenSource.Token); });
            }
        }

        public void Stop()
        {
            Config.Log.Info(TAG, "Parando a conexão serial");
            // The port is closed before cancelling; since the loop checks the token only between
            // one-second sleeps, Wait can block for about a second.
            if (serial.IsOpen)
            {
                serial.Close();
            }

            if (task != null && !task.IsCompleted)
            {
                cancellationTokenSource?.Cancel();
                task?.Wait();
                cancellationTokenSource?.Dispose();
                task?.Dispose();
                task = null;
                // Disconnected is set only after the loop has ended, so the next Start begins by
                // searching for a port again.
                Status = CommunicationStatus.Disconnected;
            }
        }

        /// <summary>
        /// Any exception here, including a read timeout, is logged and turned into default(T),
        /// which is null for reference types, so callers test the result for null.
        /// </summary>
        public T SendRequest<T>(IDeviceMessage request)
        {
            Config.Log.Info(TAG, "Enviando requisição à conexão serial");

            try
            {
                SendMessage(request);
                if (decoder == null)
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(serial.ReadLine());

                    return request.Deserialize<T>(buffer);
                }
                else
                {
                    byte[] decodedBuffer;
                    // The decoder keeps partial frames between calls; a 500 ms gap with no byte
                    // throws TimeoutException and leaves the loop through the catch.
                    while (!decoder.Decode((byte)serial.ReadByte(), out decodedBuffer))
                    {

                    }

                    return request.Deserialize<T>(decodedBuffer);
                }


            }
            catch (Exception ex)
            {
                Config.Log.Error(nameof(DeviceConnectionSerial<DataType>), "Erro ao enviar requisição: ", ex);
                return default;
            }
        }

        public void SendMessage(IDeviceMessage data)
        {
            Config.Log.Info(TAG, "Eviando dados da conexão serial");
            // With the port closed nothing is written, and the read in SendRequest then throws and
            // returns default.
            if (serial.IsOpen)
            {
                var bytes = data.Serialize<IDeviceMessage>(data);
                serial.Write(bytes, 0, bytes.Length);
            }
        }

        public void Write(int[] values)
        {
            throw new NotSupportedException();
        }

        public void Write(int channel, int value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Stop disposes the task and token source only when the task was still running; these
        /// calls cover the other case.
        /// </summary>
        public void Dispose()
        {
            Stop();
            serial?.Dispose();
            task?.Dispose();
            cancellationTokenSource?.Dispose();
        }

        /// <summary>
        /// Two-state loop polled once per second: search for a device while Disconnected, watch the
        /// open port while Connected; other status values just sleep.
        /// </summary>
        private void ConnectionTask(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                switch (Status)
                {
                    case CommunicationStatus.Disconnected:
                        if (Connect())
                        {
                            Status = CommunicationStatus.Connected;
                        }

                        break;
                    case CommunicationStatus.Connected:

                        if (!serial.IsOpen)
                        {
                            Status = CommunicationStatus.Disconnected;
                        }

                        break;
                }

                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Tries ports in enumeration order and stops at the first one that opens and passes the
        /// handshake.
        /// </summary>
        private bool Connect()
        {
            Config.Log.Info(TAG, "Iniciando a conexão serial das portas");
            var ports = GetSerialPorts();

            for (var i = 0; i < ports.Count; i++)
            {
                var p = ports[i];

                if (DeviceIDs != null)
                {
                    bool founded = false;
                    foreach (UsbDeviceIdsDTO ids in DeviceIDs)
                    {
                        try
                        {
                            // The port's Vid/Pid are hex text; if no VID_ tag was found, Vid still
                            // holds the whole PNP id and conversion throws, which is logged before
                            // the next id pair is tried.
                            if (Convert.ToInt32(p.Vid, 16) == ids.Vid && Convert.ToInt32(p.Pid, 16) == ids.Pid)
                            {
                                if (serial.IsOpen)
                                {
                                    serial.Close();
                                }

                                serial.PortName = p.Name;
                                founded = true;
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Config.Log.Error(TAG, $"Error converting vid/pid: {p.Vid} {p.Pid}. Info: {ex.Message}", null);
                            continue;
                        }
                    }
                    // Ports matching none of DeviceIDs are skipped without being opened.
                    if (!founded)
                        continue;
                }
                else
                {
                    if (serial.IsOpen)
                    {
                        serial.Close();
                    }

                    serial.PortName = p.Name;
                }

                // SerialPort refuses a PortName change while open, hence the closes above; this
                // one makes sure Open starts from a closed port.
                if (serial.IsOpen)
                {
                    serial.Close();
                }

                try
                {
                    Console.WriteLine(p);
                    // A failing Open or a throwing handshake is logged and the loop moves on to
                    // the next port.
                    serial.Open();

                    if (ConnectRequest != null)
                        if (ConnectRequest())
                        {
                            Status = CommunicationStatus.Connected;
                            return true;
                        }
                }
                catch (Exception ex)
                {
                    Config.Log.Info(TAG, "Exceção gerada: " + ex);
                    Console.WriteLine(ex.Message);
                }
            }

            return false;
        }



        /// <summary>
        /// Returns all serial ports with name, caption and VID/PID when WMI works; on any WMI
        /// failure it returns names only.
        /// </summary>
        private List<ComPortDTO> GetSerialPorts()
        {
            Config.Log.Info(TAG, "Verificando portas seriais via sistema operacional...");
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM WIN32_SerialPort"))
                {
                    List<ComPortDTO> ports = searcher.Get().Cast<ManagementBaseObject>().ToList().Select(p =>
                    {
                        ComPortDTO port = new ComPortDTO();
                        port.Name = p.GetPropertyValue("DeviceID").ToString();
                        port.Description = p.GetPropertyValue("Caption").ToString();
                        // Vid briefly holds the full PNPDeviceID until the regex below narrows it.
                        port.Vid = p.GetPropertyValue("PNPDeviceID").ToString();
                        Config.Log.Info(TAG, $"[{port.Name}] {port.Description} - PNPDeviceID:{port.Vid}");
                        // Takes the four hex digits after VID_ and PID_: "...VID_1A2B&PID_3C4D..."
                        // gives Vid "1A2B", Pid "3C4D"; without a match Pid stays null.
                        Match vidMatch = Regex.Match(port.Vid, "VID_([0-9A-F]{4})", RegexOptions.IgnoreCase);
                        Match pidMatch = Regex.Match(port.Vid, "PID_([0-9A-F]{4})", RegexOptions.IgnoreCase);
                        if (vidMatch.Success)
                        {
                            port.Vid = vidMatch.Groups[1].Value;
                        }

                        if (pidMatch.Success)
                        {
                            port.Pid = pidMatch.Groups[1].Value;
                        }

                        return port;
                    }).ToList();

                    if (ports.Count() == 0)
                    {
                        Config.Log.Info(TAG, "Nenhum dispositivo foi encontrado.");
                    }

                    Config.Log.Info(TAG, "Portas seriais verificadas");

                    return ports;
                }
            }
            catch (Exception ex)
            {
                Config.Log.Error(TAG, "Erro ao obter a lista de portas seriais. ", ex);
                Config.Log.Info(TAG, "Obtendo lista de portas seriais via hardware. ");

                // These entries have null Vid/Pid; Convert.ToInt32(null, 16) yields 0, so against
                // DeviceIDs they compare as VID 0, PID 0.
                var ports = System.IO.Ports.SerialPort.GetPortNames();

                var result = new List<ComPortDTO>();

                foreach (var port in ports)
                {
                    Config.Log.Info(TAG, $"[{port}]");
                    result.Add(new ComPortDTO() { Name = port });
                }

                return result;
            }
        }

        public T GetConfig<T>()
        {
            throw new NotSupportedException();
        }

        public void SetConfig<T>(T config)
        {
            throw new NotSupportedException();
        }
    }
}
