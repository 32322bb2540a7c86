/*
 * Lists the serial ports the operating system reports, each as a SerialPortInfo whose description
 * is just its name, and returns nothing for any endpoint kind other than Serial.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.Domain.ValueObjects.Transports.Serial;

namespace TalteVik.Infrastructure.Transports.Serial
{
    public sealed class SystemSerialPortDiscovery : IEndpointDiscovery
    {
        public IReadOnlyList<SerialPortInfo> FindAll(EndpointKind kind = EndpointKind.Serial)
        {
            if (kind != EndpointKind.Serial)
                return Array.Empty<SerialPortInfo>();

            var names = GetCleanPortNames();

            var result = new List<SerialPortInfo>(names.Length);
            foreach (var name in names)
            {
                result.Add(new SerialPortInfo(
                    portName: name,
                    displayName: name
                ));
            }

            return result;
        }
        /// <summary>
        /// Drops blank names, trims the rest, removes duplicates that differ only by case and sorts
        /// case-insensitively, e.g. "COM3", "com3", "COM1" become "COM1", "COM3"; any failure while
        /// enumerating gives an empty array.
        /// </summary>
        public static string[] GetCleanPortNames()
        {
            try
            {
                return SerialPort.GetPortNames()
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Select(x => x.Trim())
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                    .ToArray();
            }
            catch
            {
                return Array.Empty<string>();
            }
        }
    }
}
