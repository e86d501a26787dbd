using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace WeightScale
{
    /// <summary>
    /// Reads a serial scale that sends its weight continuously (9600 8N1, one reading a line).
    /// The constructor opens the port (closing the one a previous instance opened on the same
    /// port) and reads in the background; getWeightScale gives the latest complete line.
    /// </summary>
    public class WeightScales
    {
        private static readonly Dictionary<string, WeightScales> open = new Dictionary<string, WeightScales>();

        private readonly SerialPort port;
        private readonly object sync = new object();
        private string pending = "";
        private string latest = "";

        public WeightScales(string portName)
        {
            port = new SerialPort(portName, 9600, Parity.None, 8, StopBits.One);
            lock (open)
            {
                if (open.TryGetValue(portName, out var previous)) previous.Close();
                port.DataReceived += OnData;
                port.Open();
                open[portName] = this;
            }
        }

        private void OnData(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                string text = port.ReadExisting();
                lock (sync)
                {
                    pending += text;
                    var lines = pending.Split('\r', '\n');
                    pending = lines[lines.Length - 1];
                    for (int i = lines.Length - 2; i >= 0; i--)
                        if (lines[i].Trim().Length > 0) { latest = lines[i].Trim(); break; }
                    if (pending.Length > 256) pending = "";
                }
            }
            catch { }
        }

        private void Close()
        {
            try { port.DataReceived -= OnData; port.Close(); port.Dispose(); }
            catch { }
        }

        /// <summary>The latest reading as the scale sent it, "" if none arrived yet.</summary>
        public string getWeightScale()
        {
            lock (sync) return latest;
        }
    }
}
