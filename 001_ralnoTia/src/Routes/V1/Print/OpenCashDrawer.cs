/*
 * Registers a GET endpoint that opens the cash drawer tied to the calling station. The StationID
 * header selects a station row, and its CashDrawer id selects a drawer row. That row's Printer id
 * is looked up among the cached sales printers. The printer's name is then compared with the local
 * serial port and print queue names, and each match gets a Printer told to open its drawer. A
 * missing header, station or drawer printer gives 400 with the error message; otherwise the reply
 * is 200 with an empty body.
 */
using PrintCore;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Printing;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum.SettingEnum;
using ralnoTia.GlobalCache;

namespace ralnoTia.Routes.V1.Print
{
    public class OpenCashDrawer : BaseRoute
    {
        private string route;
        public OpenCashDrawer()
        {
            // GetRoutePath derives the path from this instance, and the handler below is
            // registered when the route object is constructed.
            route = GetRoutePath(this);
            SimpleHttp.Route.Add(route,(myRequest, myResponse, data) => {
                try
                {
                    // The lookups run on the thread pool but are waited on with
                    // GetAwaiter().GetResult(). That rethrows the original exception rather than
                    // an AggregateException, so the catch below reports messages such as "No
                    // Station!" unchanged.
                    Task.Run(() => {
                        var stationID = myRequest.Headers.Get("StationID");
                        SettingStationLists myStation = null;
                        if (stationID == null)
                        {

                            throw new InvalidOperationException("No Station Selected!");
                        }
                        else
                        {
                            // stationID must parse as an unsigned integer, or uint.Parse throws
                            // and the request ends with 400.
                            myStation = MySqlORM.DB.Select<SettingStationLists>()
                          .Where(s => s.Id == uint.Parse(stationID)).ToOne();
                        }
                        if (myStation == null)
                        {
                            throw new InvalidOperationException("No Station!");
                        }
                        // If the station has no matching drawer row, myDrawer stays null and the
                        // request ends with "No CashDrawer!".
                        var myDrawer = MySqlORM.DB.Select<SettingCashDrawerLists>()
                          .Where(d => d.Id == myStation.CashDrawer).ToOne();
                        SettingPrinterLists cashDrawer = null;
                        if (myDrawer   != null)
                        {
                            // Searches the in-memory SettingListCache rather than the database,
                            // and only a printer whose Type is SALESPRINTER qualifies.
                            cashDrawer = SettingListCache.SettingPrinterLists.Find(p => p.Id == myDrawer.Printer && p.Type == (byte)EnumSettingDataType.SettingPrinterType.SALESPRINTER);
                        }
                        if (cashDrawer != null)
                        {

                            // This task is not awaited. The outer task finishes and 200 is sent
                            // without waiting for the drawer, and exceptions thrown here never
                            // reach the handler's catch.
                            Task.Run(() => {
                                LocalPrintServer localPrintServer = new LocalPrintServer();
                                PrintQueueCollection localPrinterQueues = localPrintServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });

                                // Serial port names come first, then local and connected print
                                // queue names.
                                List<string> printers = new List<string>();
                                string[] ComPortName = SerialPort.GetPortNames();
                                foreach (var serialPortName in ComPortName)
                                {
                                    printers.Add(serialPortName);
                                }
                                foreach (PrintQueue printer in localPrinterQueues)
                                {
                                    printers.Add(printer.Name);
                                }

                                foreach (string s in printers)
                                {
                                    // Exact, case-sensitive comparison with the trimmed stored
                                    // name. A name listed both as a port and as a queue matches
                                    // twice and opens the drawer twice.
                                    if (s == cashDrawer.PrinterName.Trim())
                                    {
                                        Printer printer = new Printer(s, 0, 0);
                                        printer.OpenDrawer();


                                    }
                                }





                            });


                        }
                        else
                        {
                            throw new InvalidOperationException("No CashDrawer!");
                        }


                    }).GetAwaiter().GetResult();




                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK)
                            .AsText("", "text/html");
                }
                catch (Exception e)
                {
                    // Errors send 400 with the exception message written through GZipResponse.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }

            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

        }
    }
}
