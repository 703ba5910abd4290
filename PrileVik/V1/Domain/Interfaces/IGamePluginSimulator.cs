/*
 * Plugin used for simulation, with settable process names and errors that can be injected at start
 * or during processing.
 */
using PrileVik.V1.Domain.DTOs;
using PrileVik.V1.Domain.Errors;
using System;
using System.Collections.Generic;

namespace PrileVik.V1.Domain.Interfaces
{
    public interface IGamePluginSimulator : IGamePlugin, System.IDisposable
    {
        List<string> ProcessNamesList { get; set; }

        Exception StartError { get; set; }

        Exception ProcessDataError { get; set; }
    }
}
