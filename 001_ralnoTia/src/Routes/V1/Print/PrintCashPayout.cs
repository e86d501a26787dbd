/*
 * Handles a POST that prints a cash in/out slip for one cash history entry on the station's
 * receipt printer. The body gives the history Id and an optional operator id, and the StationID
 * header selects the station. The station's receipt printer setting is matched against the names
 * of local serial ports and print queues, and each match constructs a CashInAndOutTemplate with
 * the history row, the printer settings and the operator name. Print errors are swallowed, so the
 * caller gets 200 with an empty body unless reading or a lookup fails, which answers 400.
 */
using SimpleHTTP;
using SimpleHttp;
using FreeSql;
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Printing;
using System.Collections.Generic;
using ralnoTia.Common;
using ralnoTia.Entity.User;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models.Report;
using ralnoTia.PrintTemplate;
using static ralnoTia.Enum.ApiMethods;
using Newtonsoft.Json;


namespace ralnoTia.Routes.V1.Print
{
    public class PrintCashPayout : BaseRoute
    {
        private readonly string route;

        public PrintCashPayout()
        {
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var sr1 = myRequest.InputStream)
                    {
                        using (var sr = new StreamReader(sr1, myRequest.ContentEncoding))
                        {
                            var json = sr.ReadToEnd();
                            var reportSummaryModel = JsonConvert.DeserializeObject<CashPayoutModel>(json);

                            // The history row is loaded before the station checks; an unknown Id
                            // gives null, which is passed on to the template as it is.
                            var cashHistory = MySqlORM.DB.Select<SettingCashHistory>().Where(ul => ul.Id == reportSummaryModel.Id).ToOne();
                            // Station
                            var stationID = myRequest.Headers.Get("StationID");
                            SettingStationLists myStation = null;

                            // A missing header, or a station id with no row, returns without
                            // setting a status or writing a body.
                            if (stationID == null)
                            {
                                return;
                            }

                            myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();

                            if (myStation == null)
                            {
                                return;
                            }

                            uint operatorId = 0;
                            string myOperator = null;

                            if (!string.IsNullOrEmpty(reportSummaryModel.OperatorId))
                            {
                                // Operator id 0 stands for no operator; a non-numeric value throws
                                // and the request gets a 400.
                                operatorId = uint.Parse(reportSummaryModel.OperatorId);
                            }

                            LocalPrintServer print_server = new LocalPrintServer();
                            PrintQueueCollection print_queues = print_server.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });

                            List<string> printers = new List<string>();

                            // Candidate printer names are collected with serial port names first,
                            // then the names of local and connected print queues.
                            string[] serialPorts = SerialPort.GetPortNames();

                            foreach (string sp in serialPorts)
                            {
                                printers.Add(sp);
                            }

                            foreach (PrintQueue pq in print_queues)
                            {
                                printers.Add(pq.Name);
                            }

                            if (operatorId != 0)
                            {
                                // The operator is looked up in the cache; an id with no entry
                                // leaves the name null.
                                if (OperatorCache.Operator.Find(p => p.Id == operatorId) != null)
                                {
                                    myOperator = OperatorCache.Operator.Find(p => p.Id == operatorId).Name;
                                }
                            }

                            //print receipts
                            try
                            {
                                // Only a printer whose Id equals the station's ReceiptPrinter and
                                // whose Type is 1 is used. Any exception in this block is dropped,
                                // so the response stays 200.
                                var receiptPrinterResult = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);

                                if (receiptPrinterResult != null)
                                {
                                    foreach (var printer in printers)
                                    {
                                        // Names compare case-insensitively, with the configured
                                        // name trimmed. A template is created once per matching
                                        // entry, so a name found both as a port and as a queue is
                                        // used twice.
                                        if (printer.ToLower() == receiptPrinterResult.PrinterName.ToLower().Trim())
                                        {
                                            CashInAndOutTemplate cashInAndOutTemplate = new CashInAndOutTemplate(cashHistory, receiptPrinterResult, myOperator);
                                        }
                                    }
                                }
                            }
                            catch { }

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            // The success response carries an empty text body.
                            myResponse.AsText("", "text/html");
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures outside the print block, such as bad JSON or a bad operator id,
                    // answer 400 with the exception message.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.POST.ToString());
        }
    }
}
