/*
 * Finds serial ports and keeps one of them connected to a device. GetPorts lists ports with their
 * USB vendor and product ids through WMI, and Connect tries each port in turn. A port is kept only
 * if it passes the optional VID/PID filter and then the ConnectRequest callback. ConnectionTask
 * runs a polling loop on a pool thread that drives Status between Connecting, Connected, Stopping
 * and Stopped. SendRequest is a blocking request and reply call on the same port. It frames data
 * with the optional decoder or reads a single text line, and it turns any failure into a default
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PrileVik.Modules.Decoder;
using PrileVik.Modules.Serializer;
using PrileVik.V1.Domain;

namespace PrileVik.Modules.Comm
{
    /// <summary>
    /// One serial port as found by GetPorts: Name is the port name such as COM3, and Vid and Pid
    /// hold four hex digits taken from the device id, or null when these are absent or the list
    /// came from the fallback path.
    /// </summary>
    public class SerialPortInfo
    {
        public string Name { get; set; }
        /// <summary>
        /// While GetPorts builds an entry, this first holds the whole device id string and is then
        /// replaced by just the VID digits, or by null.
        /// </summary>
        public string Vid { get; set; }
        public string Pid { get; set; }
        public string Description { get; set; }
    }

    public class ConnectionSerial : ConnectionBase
    {
        /// <summary>
        /// The single port object for this connection; Connect changes its PortName while it tries
        /// each candidate.
        /// </summary>
        private readonly System.IO.Ports.SerialPort serial;

        public string Port => serial?.PortName;

        /// <summary>
        /// Optional VID/PID filter; when it is null, every listed port is tried.
        /// </summary>
        private readonly ConnectionDeviceInfo[] devices;
        /// <summary>
        /// When set, outgoing bytes are framed by Encode and replies are read byte by byte through
        /// Decode; when null, replies are read as one text line.
        /// </summary>
        private readonly IDecoder decoder;

        private readonly ISerializer serializer;

        private const string TAG = "ConnectionSerial";

        /// <summary>
        /// serial must not be null, because its settings are written here; the decoder and the
        /// device list are optional.
        /// </summary>
        public ConnectionSerial(System.IO.Ports.SerialPort serial, ISerializer serializer, IDecoder decoder = null, ConnectionDeviceInfo[] devices = null)
        {
            this.serial = serial;
            this.serializer = serializer;
            this.decoder = decoder;
            this.devices = devices;
            // Timeout
            // A read that gets no byte within 1000 ms throws, and SendRequest then returns
            // default.
            this.serial.ReadTimeout = 1000;
            // A write that does not finish within 500 ms also throws, and SendRequest turns that
            // into a default result as well.
            this.serial.WriteTimeout = 500;
            this.serial.BaudRate = 115200;
            this.serial.DtrEnable = true;
        }

        /// <summary>
        /// Writes the request and blocks the calling thread until one full reply is read or a read
        /// fails; every exception is logged and becomes default(TResponse), which is null for
        /// reference types.
        /// </summary>
        public override TResponse SendRequest<TResponse, TRequest>(TRequest request)
        {
            byte[] buffPacket = null;
            var packetIsComplete = false;
            TResponse response;
            try
            {
                this.SendMessage(request);
                if (this.decoder != null)
                {
                    // Bytes go to the decoder one at a time, and buffPacket is used only from the
                    // call that returns true; the loop otherwise ends only when a read throws.
                    while(!packetIsComplete)
                    {
                        var readedByte = (byte)this.serial.ReadByte();                        
                        packetIsComplete = this.decoder.Decode(readedByte, out buffPacket);
                    }
                    response = this.serializer.Deserialize<TResponse>(buffPacket);
                }
                else
                {
                    // ReadLine stops at the port's NewLine and drops it; the text is turned back
                    // into UTF-8 bytes so that the same serializer handles both paths.
                    string readedString = this.serial.ReadLine();
                    byte[] buffReadedString = Encoding.UTF8.GetBytes(readedString);
                    response = this.serializer.Deserialize<TResponse>(buffReadedString);
                }
            }
            catch (Exception e)
            {
                Config.Log.Error("DeviceConnectionSerial", "Erro ao enviar requisição: ", e);
                response = default;
            }
            return response;
        }

        /// <summary>
        /// Does nothing when the port is closed, so the read that follows in SendRequest then
        /// throws and the request yields default.
        /// </summary>
        private void SendMessage<T>(T message)
        {
            if (this.serial.IsOpen)
            {
                var buff = this.serializer.Serialize(message);
                if (this.decoder != null)
                {
                    buff = this.decoder.Encode(buff);
                }
                this.serial.Write(buff, 0, buff.Length);
            }
        }

        /// <summary>
        /// Each pass reads Status once: Connecting retries Connect, Connected drops back to
        /// Connecting when the port is found closed, and Stopping closes the port and sets Stopped,
        /// which ends the loop.
        /// </summary>
        protected override Task ConnectionTask()
        {
            return Task.Run(() =>
            {
                Config.Log.Info(TAG, "Iniciando task de conexão");
                while (this.Status != ConnectionStatus.Stopped)
                {
                    switch (this.Status)
                    {
                        case ConnectionStatus.Connecting:
                            if (this.Connect())
                            {
                                Config.Log.Info(TAG, "Conectado");
                                this.Status = ConnectionStatus.Connected;
                            }
                            break;
                        case ConnectionStatus.Connected:
                            if (!this.serial.IsOpen)
                            {
                                Config.Log.Info(TAG, "Conectando...");
                                this.Status = ConnectionStatus.Connecting;
                            }
                            break;
                        case ConnectionStatus.Stopping:
                            Config.Log.Info(TAG, "Desconectando...");
                            if (this.serial.IsOpen)
                            {
                                this.serial.Close();
                            }
                            this.Status = ConnectionStatus.Stopped;
                            break;
                    }
                    // This one-second pause sets both how often Connect is retried and how quickly
                    // a closed port or a stop request is noticed.
                    System.Threading.Thread.Sleep(1000);
                }
                Config.Log.Info(TAG, "Finalizando da task de conexão");
            });
        }

        /// <summary>
        /// Returns true for the first port that opens and passes ConnectRequest; without a
        /// ConnectRequest callback no port is ever accepted, and the method returns false.
        /// </summary>
        private bool Connect()
        {
            Config.Log.Info(TAG, "Iniciando a conexão serial");
            var ports = GetPorts();

            for (int i = 0; i < ports.Count; i++)
            {
                // The port is closed before PortName changes, since SerialPort refuses a new name
                // while it is open; this also closes a port that failed the handshake on the
                // previous pass.
                if (this.serial.IsOpen)
                {
                    this.serial.Close();
                }
                var port = ports[i];

                if (this.devices != null)
                {
                    var found = false;
                    foreach (var deviceInfo in devices)
                    {
                        // Vid and Pid are hex text, so "00FF" parses to 255 before it is compared
                        // with the numeric entry; a null string converts to 0.
                        if (Convert.ToInt32(port.Vid, 16) == deviceInfo.Vid &&
                            Convert.ToInt32(port.Pid, 16) == deviceInfo.Pid)
                        {
                            this.serial.PortName = port.Name;
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        continue;
                    }
                }
                else
                {
                    this.serial.PortName = port.Name;
                }

                try
                {
                    this.serial.Open();
                    // The handshake runs on the freshly opened port; a false result or an
                    // exception moves on to the next port.
                    if (this.ConnectRequest != null && this.ConnectRequest())
                    {
                        this.Status = ConnectionStatus.Connected;
                        return true;
                    }
                }
                catch (Exception e)
                {
                    Config.Log.Info(TAG, "Exceção gerada: " + e);
                    Console.WriteLine(e.Message);
                }
            }
            return false;

        }
        /// <summary>
        /// If anything in the WMI query or in mapping a port throws, the whole WMI result is
        /// dropped and the bare names from SerialPort.GetPortNames are returned with no ids.
        /// </summary>
        public static List<SerialPortInfo> GetPorts()
        {
            Config.Log.Info(TAG, "Verificando portas seriais via sistema operacional...");
            try
            {
                using (System.Management.ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM WIN32_SerialPort"))
                {
                    var ports = searcher.Get()
                        .Cast<ManagementBaseObject>()
                        .ToList()
                        .Select(p => {
                            var port = new SerialPortInfo();
                            port.Name = p.GetPropertyValue("DeviceID").ToString();
                            port.Description = p.GetPropertyValue("Caption").ToString();
                            port.Vid = p.GetPropertyValue("PNPDeviceID").ToString();
                            // Contains is case-sensitive while the regexes below ignore case, so
                            // only ids with upper-case VID and PID text are parsed; for any other
                            // id, both Vid and Pid stay null.
                            if (!port.Vid.Contains("VID") || !port.Vid.Contains("PID"))
                            {
                                port.Vid = null;
                                return port;
                            }
                            Config.Log.Info(TAG, $"[{port.Name}] {port.Description} - PNPDeviceID:{port.Vid}");

                            // For example, the id USB\VID_12AB&PID_00FF\6&1 yields Vid "12AB" and
                            // Pid "00FF"; if the PID match fails, Pid stays null.
                            Match vidMatch = Regex.Match(port.Vid, @"VID_([0-9A-F]{4})", RegexOptions.IgnoreCase);
                            Match pidMatch = Regex.Match(port.Vid, @"PID_([0-9A-F]{4})", RegexOptions.IgnoreCase);
                            if (vidMatch.Success)
                            {
                                port.Vid = vidMatch.Groups[1].Value;
                            }
                            else
                            {
                                port.Vid = null;
                            }
                            if (pidMatch.Success)
                            {
                                port.Pid = pidMatch.Groups[1].Value;
                            }
                            return port;
                        })
                        .ToList();
                    // An empty list is still returned and is only logged, not treated as an error.
                    if (ports.Count() == 0)
                    {
                        Config.Log.Info(TAG, "Nenhum dispositivo foi encontrado.");
                    }

                    Config.Log.Info(TAG, "Portas seriais verificadas");
                    return ports;
                }
            }
            catch (Exception e)
            {
                Config.Log.Error(TAG, "Erro ao obter a lista de portas seriais. ", e);
                Config.Log.Info(TAG, "Obtendo lista de portas seriais via hardware. ");
                var ports = System.IO.Ports.SerialPort.GetPortNames();
                var serialPorts = new List<SerialPortInfo>();
                foreach (var port in ports)
                {
                    Config.Log.Info(TAG, $"[{port}]");
                    serialPorts.Add(new SerialPortInfo() { Name = port });
                }

                return serialPorts;
            }
        }

    }
}
