/*
 * Watches a serial modem for caller-ID text and turns each detected call into a CallHistory
 * record. The record is sent as JSON through WSCache.WS and then inserted into the database. The
 * constructor opens the port and enables caller-ID, then queues ReadPort, which loops forever on a
 * thread-pool thread. That loop shares the sp field with OpenPort, replacing it whenever the port
 * is found closed.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using uServe.Utils;

namespace ralnoTia.Service
{
    public class CallerIDService
    {
        /// <summary>
        /// Replaced by a new instance on every OpenPort call, so references held elsewhere may
        /// point at a disposed port.
        /// </summary>
        public SerialPort sp;
        public string SerialPort;

        public CallerIDService(string com)
        {
            Logger.Exception("Use" + com);
            SerialPort = com;
            // If opening fails, the exception leaves the constructor and ReadPort is never queued.
            OpenPort();
            // ReadPort never returns, so it holds a pool thread for the life of the process.
            ThreadPool.QueueUserWorkItem(ReadPort);
        }

        private void OpenPort()
        {
            try
            {
                Logger.Exception("Open port");
                sp = new SerialPort(SerialPort, 9600, Parity.None, 8, StopBits.One);
                sp.Open();
                sp.DiscardInBuffer();
                // Both timeouts are in milliseconds.
                sp.ReadTimeout = 1;
                sp.WriteTimeout = 2;
                Write_CID_command();
            }
            catch
            {
                // The pause delays the rethrow, and callers see only this generic message, not the
                // original error.
                sp.Dispose();
                Thread.Sleep(TimeSpan.FromSeconds(1));
                throw new Exception("Create Callerid Fail");
            }
        }

        public void Write_CID_command()
        {
            // The same enable command is tried with three line endings; WriteLine also appends the
            // port's NewLine to each.
            var orders = new List<string>();
            orders.Add("AT+VCID=1\r\n");
            orders.Add("AT+VCID=1");
            orders.Add("AT+VCID=1\r");

            if (sp.IsOpen)
            {
                // Any I/O exception ends the attempts silently, so OpenPort still succeeds without
                // an OK reply.
                try
                {
                    var i = 0;
                    var hasSucceed = false;
                    // Up to five rounds of three commands, at most 15 writes, stopping at the
                    // first reply containing "OK".
                    while (i < 5 && !hasSucceed)
                    {
                        for (var m = 0; m < orders.Count; m++)
                        {
                            sp.DiscardInBuffer();
                            sp.WriteLine(orders[m]);
                            // ReadExisting returns only what has already arrived and does not
                            // wait, so only an immediate reply is seen.
                            var origin = sp.ReadExisting();

                            if (origin.Contains("OK"))
                            {
                                hasSucceed = true;
                                break;
                            }
                        }

                        i++;
                    }
                }
                catch
                {
                }
            }
        }

        private void ReadPort(object state)
        {
            while (true)
            {
                try
                {
                    if (!sp.IsOpen)
                    {
                        OpenPort();
                    }

                    // An empty result means nothing is buffered; the loop then polls again after
                    // 500 ms.
                    var origin = sp.ReadExisting().Trim();
                    if (string.IsNullOrEmpty(origin))
                    {
                        Thread.Sleep(500);
                        continue;
                    }

                    // A chunk containing NMBR is parsed as KEY=VALUE lines; any other chunk is
                    // searched for a dashed number.
                    if (origin.Contains("NMBR"))
                    {
                        //解析来电号码
                        var splits1 = origin
                            .Split(new[] { "\r\n", "\r", "\n" },
                                StringSplitOptions.RemoveEmptyEntries)
                            .Select(p => p.Trim()).ToList();
                        var history = new CallHistory();
                        foreach (var split_1 in splits1)
                        {
                            // "NMBR = 15551234567" splits into "NMBR" and "15551234567".
                            var newArr = split_1.Split('=').Select(p => p.Trim()).ToArray();
                            // Values of 10 characters or fewer are kept; a longer one loses its
                            // first character, so "15551234567" becomes "5551234567".
                            if (newArr[0].Trim() == "NMBR")
                                if (newArr[1].Trim().Length <= 10)
                                {
                                    history.Number = newArr[1].Trim();
                                }
                                else
                                {
                                    history.Number = newArr[1].Trim().Substring(1);
                                }

                            if (newArr[0].Trim() == "NAME") history.Name = newArr[1].Trim();
                        }

                        // The port name identifies which line took the call.
                        history.Line = sp.PortName.Trim();
                        var socket = new SocketMessage
                        {
                            Code = 0,
                            Message = "Ok",
                            Data = history
                        };
                        var socketJs = JsonConvert.SerializeObject(socket);
                        // The broadcast happens before the insert, so an insert failure still
                        // leaves the message sent.
                        WSCache.WS.SendMessage(socketJs);
                        MySqlORM.DB.GetGuidRepository<CallHistory>().Insert(history);
                    }
                    else
                    {
                        //从字符串中线上电话号码
                        var match = Regex.Match(origin, @"\d{3}-\d{3}-\d{4}");
                        // Only the first "ddd-ddd-dddd" match in the chunk is used.
                        if (match.Success)
                        {
                            var history = new CallHistory();
                            var phone = match.Value;
                            history.Number = phone;
                            history.Line = sp.PortName.Trim();
                            var socket = new SocketMessage
                            {
                                Code = 0,
                                Message = "Ok",
                                Data = history
                            };
                            var socketJs = JsonConvert.SerializeObject(socket);
                            WSCache.WS.SendMessage(socketJs);
                            MySqlORM.DB.GetGuidRepository<CallHistory>().Insert(history);
                        }
                    }
                }
                catch
                {
                    // Disposing makes the next pass find the port closed and call OpenPort. A
                    // failed reopen lands here again after its own one-second pause, so retries
                    // run about every two seconds.
                    sp.Dispose();
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }
            }
        }
    }
}
