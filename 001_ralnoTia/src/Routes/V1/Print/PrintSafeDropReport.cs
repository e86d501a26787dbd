/*
 * Registers a POST endpoint that prints a cash safe-drop slip on the calling station's receipt
 * printer. The JSON body is read as a CashPayoutModel whose Id selects one SettingCashHistory row.
 * The StationID header selects the station, whose ReceiptPrinter id is looked up among cached
 * sales printers, and the optional operator id resolves to a name in OperatorCache. The slip comes
 * from constructing CashSafeDropTemplate once for each local serial port or print queue whose name
 * matches the printer's.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Printing;
using ralnoTia.Common;
using static ralnoTia.Enum.ApiMethods;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum.SettingEnum;
using ralnoTia.GlobalCache;
using ralnoTia.Models.Report;
using ralnoTia.PrintTemplate;
namespace ralnoTia.Routes.V1.Print
{
    public class PrintSafeDropReport : BaseRoute
    {
        private readonly string route;
        public PrintSafeDropReport()
        {
            route = GetRoutePath(this);
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    // The body is read to the end with the request's declared encoding. A body
                    // that deserializes to null makes the next property access throw, giving 400.
                    using var receiveStream = myRequest.InputStream;
                    using var readStream = new StreamReader(receiveStream, myRequest.ContentEncoding);
                    string reportData = readStream.ReadToEnd();
                    CashPayoutModel reportSummaryModel = JsonConvert.DeserializeObject<CashPayoutModel>(reportData);
                    // If no row has this Id, cashPayout is null and is passed to the template as
                    // is.
                    var cashPayout = MySqlORM.DB.Select<ralnoTia.Entity.Setting.SettingCashHistory>()
                                  .Where(ul => ul.Id == reportSummaryModel.Id).ToOne();                   
                    var stationID = myRequest.Headers.Get("StationID");
                    SettingStationLists myStation = null;
                    // A missing header or an unknown station returns early here without a status
                    // or body being set, rather than throwing.
                    if (stationID == null)

                    {
                        return;
                    }
                    else
                    {
                        myStation = MySqlORM.DB.Select<SettingStationLists>()
                      .Where(s => s.Id == uint.Parse(stationID)).ToOne();
                    }
                    if (myStation == null)
                    {
                        return;
                    }
                    uint operatorId = 0;
                    string operators = null;
                    // OperatorId arrives as a string. Null or empty leaves 0, so no name is looked
                    // up; a non-numeric value makes uint.Parse throw and the request ends with
                    // 400.
                    if (!string.IsNullOrEmpty(reportSummaryModel.OperatorId))
                    {
                        operatorId = uint.Parse(reportSummaryModel.OperatorId);
                    }
                    LocalPrintServer localPrintServer = new LocalPrintServer();
                    PrintQueueCollection localPrinterQueues = localPrintServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });

                    // Serial port names first, then local and connected print queue names, built
                    // before it is known whether the station has a receipt printer.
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
                    if (operatorId != 0)
                    {
                        if (OperatorCache.Operator.Find(p => p.Id == operatorId) != null)
                        {
                            operators = OperatorCache.Operator.Find(p => p.Id == operatorId).Name;
                        }
                    }
                    // Any exception from the printer lookup or template construction is swallowed
                    // here, so a failed print still answers 200.
                    try
                    {

                        // Only a cached SALESPRINTER whose Id equals the station's ReceiptPrinter
                        // is used. If there is none, nothing is built and 200 is still sent.
                        var shiftReportPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == (byte)EnumSettingDataType.SettingPrinterType.SALESPRINTER);
                        if (shiftReportPrinter != null)
                        {
                            foreach (string s in printers)
                            {
                                // Case-insensitive comparison with the trimmed stored name. Each
                                // match builds its own template, so a name present both as a port
                                // and as a queue is handled twice.
                                if (s.ToLower() == shiftReportPrinter.PrinterName.ToLower().Trim())
                                {
                                    // Construction runs synchronously on the request thread, so
                                    // the response waits for it; the instance is not kept.
                                    new CashSafeDropTemplate(cashPayout, shiftReportPrinter, operators);
                                }
                            }
                        }
                    }
                    catch
                    {

                    }

                    


                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK)
                            .AsText("", "text/html");
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }

            }, Method.POST.ToString());

        }
    }
}
