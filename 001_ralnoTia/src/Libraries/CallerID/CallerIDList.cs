using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using uServe.Utils;

namespace CallerID
{
    /// <summary>
    /// Finds the caller-ID modems: each serial port present is opened at 9600 8N1 and asked to turn
    /// on caller ID (AT+VCID=1); the ports that answer OK are listed. Ports that cannot be opened or
    /// do not answer (printers, scales, ports in use) are left alone.
    /// </summary>
    public class CallerIDList
    {
        public IEnumerable<string> getCallList()
        {
            var found = new List<string>();
            foreach (string name in SerialPort.GetPortNames())
            {
                try
                {
                    using var port = new SerialPort(name, 9600, Parity.None, 8, StopBits.One) { ReadTimeout = 500, WriteTimeout = 500 };
                    port.Open();
                    port.DiscardInBuffer();
                    port.Write("AT+VCID=1\r");
                    Thread.Sleep(500);
                    if (port.ReadExisting().Contains("OK")) found.Add(name);
                }
                catch (Exception ex)
                {
                    Logger.Debug($"Caller ID probe {name}: {ex.Message}");
                }
            }
            Logger.Info("Caller ID modems: " + string.Join(", ", found));
            return found;
        }
    }
}
