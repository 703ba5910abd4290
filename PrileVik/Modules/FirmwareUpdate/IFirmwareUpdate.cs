/*
 * Firmware update contract: Init checks a file path and returns a state, while Erase and Start
 * report through events.
 */
using System;
using System.ComponentModel;

namespace PrileVik.Modules.FirmwareUpdate
{
    public interface IFirmwareUpdate
    {
        FirmwareUpdateState Init(string filepath);
        event EventHandler<FirmwareUpdateState> StateChanged;
        void Erase();
        void Start();
        event ProgressChangedEventHandler ProgressChanged;
    }
}
