/*
 * Implements the same input connection as the DirectInput reader without any device behind it.
 * Start(connName) marks it Connected under that name and Stop marks it Disconnected.
 * SetDataChanged raises DataChanged with whatever data the caller passes, so input updates can be
 * pushed by hand to every subscriber.
 */
using PrileVik.V1.Domain.DTOs;
using PrileVik.V1.Domain.Interfaces;
using System;


namespace PrileVik.V1.Infra
{
    public class DeviceConnectionSimulator : IDeviceConnection<DirectInputDataDTO>
    {
        private CommunicationStatus status;
        private string deviceName = "";
        /// <summary>
        /// Every set raises StatusChanged, even when the value is unchanged.
        /// </summary>
        public CommunicationStatus Status
		{
			get { return status; }
			set
			{
				status = value;
				StatusChanged?.Invoke(this, status);
			}
		}
        public string DeviceName
        {
            get { return deviceName; }
            set { throw new NotSupportedException(); }
        }
        public string Port
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }
        public string Guid { get; set; }
        public ConnectionRequest ConnectRequest
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public event EventHandler<DirectInputDataDTO> DataChanged;
		public event EventHandler<CommunicationStatus> StatusChanged;

        public DeviceConnectionSimulator() { }

        public void Dispose() { }

        public T GetConfig<T>()
        {
            throw new NotImplementedException();
        }

        public void SendMessage(IDeviceMessage data)
        {
            throw new NotImplementedException();
        }
        public T SendRequest<T>(IDeviceMessage request)
        {
            throw new NotImplementedException();
        }

        public void SetConfig<T>(T config)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The parameterless Start leaves the status and name untouched; Start(connName) is the
        /// overload that connects.
        /// </summary>
        public void Start()
        {
        }

        public void Start(string connName)
        {
            this.deviceName = connName;
            this.Status = CommunicationStatus.Connected;
        }

        public void Stop()
        {
            this.Status = CommunicationStatus.Disconnected;
        }

        public void Write(int[] values)
        {
            throw new NotImplementedException();
        }

        public void Write(int channel, int value)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// The event is raised synchronously on the caller's thread, and Status isn't checked
        /// first.
        /// </summary>
        public void SetDataChanged(DirectInputDataDTO data)
        {
            DataChanged?.Invoke(this, data);
        }
    }
}
