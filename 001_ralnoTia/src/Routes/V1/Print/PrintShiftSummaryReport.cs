/*
 * Registers a POST endpoint that prints a shift summary for one transaction group on the calling
 * station's receipt printer. The JSON body is read as a ReportShiftModel. Its operator, station
 * and transaction group filter the SettingCashHistory rows, and its station and transaction group
 * filter the paid OrderPayments rows; both lists are stored back on the model. The StationID
 * header picks the station, whose ReceiptPrinter must be a cached sales printer.
 * SummaryReportForShiftPrintTemplate is then built in a background task for each matching local
 * port or queue name, and the response carries an empty serialized dictionary.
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
using System.Threading.Tasks;
using ralnoTia.Common;
using static ralnoTia.Enum.ApiMethods;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum.SettingEnum;
using ralnoTia.GlobalCache;
using ralnoTia.PrintTemplate;
using uServeRetail.Models.Report;
// ReSharper disable InconsistentNaming

namespace ralnoTia.Routes.V1.Print
{
    public class PrintShiftSummaryReport : BaseRoute
    {
        private string route;
        public PrintShiftSummaryReport()
        {
            route = GetRoutePath(this);
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    using var receiveStream = myRequest.InputStream;
                    using var readStream = new StreamReader(receiveStream, myRequest.ContentEncoding);
                    string reportData = readStream.ReadToEnd();
                    ReportShiftModel reportSummaryModel = JsonConvert.DeserializeObject<ReportShiftModel>(reportData);

                    var stationID = myRequest.Headers.Get("StationID");
                    SettingStationLists myStation = null;
                    if (stationID == null)
                    {

                        // Checks run in this order: header, station row, transaction group,
                        // printer, then cash history. The first one that fails sets 400 with its
                        // message.
                        throw new InvalidOperationException("No Station Selected!");
                    }
                    else
                    {
                        // stationID must parse as an unsigned integer, or uint.Parse throws and
                        // the request ends with 400.
                        myStation = MySqlORM.DB.Select<SettingStationLists>()
                      .Where(s => s.Id == uint.Parse(stationID)).ToOne();
                    }
                    if (myStation == null)
                    {
                        throw new InvalidOperationException("No Station!");
                    }

                    var transactionGroupId = reportSummaryModel.TransactionGroupId;
                    // Zero means the body gave no transaction group. Past this check the
                    // TransactionGroupId filters below are always applied.
                    if (transactionGroupId == 0)
                    {
                        throw new InvalidOperationException("Transaction Id Not Found!");
                    }
                    // returnData is never filled, so a successful call returns the serialization
                    // of an empty dictionary.
                    Dictionary<string, decimal> returnData = new Dictionary<string, decimal>();
                    uint operatorId = 0;
                    string operators = null;

                    // Where is called on the builder without reassigning it, with filters added
                    // only for the fields the body supplies: operator when non-zero, station when
                    // positive, and transaction group always at this point.
                    var OrderPaymentsQuery = MySqlORM.DB.Select<SettingCashHistory>();

                    // When set, the operator id both narrows the cash history and resolves to a
                    // display name through OperatorCache. An id absent from the cache leaves
                    // operators null.
                    if (reportSummaryModel.OperatorId != 0)
                    {
                        operatorId = reportSummaryModel.OperatorId;
                        OrderPaymentsQuery.Where(d => d.OperatorId == operatorId);

                        if (OperatorCache.Operator.Find(p => p.Id == operatorId) != null)
                        {
                            operators = OperatorCache.Operator.Find(p => p.Id == operatorId).Name;
                        }
                    }
                    if (reportSummaryModel.StationId > 0)
                    {
                        // This station id comes from the body, not from the header that selects
                        // the printer, so the two can differ.
                        OrderPaymentsQuery.Where(o => o.StationId == reportSummaryModel.StationId);
                    }
                    if (transactionGroupId != 0)
                    {
                        OrderPaymentsQuery.Where(o => o.TransactionGroupId == reportSummaryModel.TransactionGroupId);
                    }
                 
                    var cashHistory = OrderPaymentsQuery.ToList();
                    reportSummaryModel.CashHistory = cashHistory;

                    // Payments are filtered by station and transaction group but not by operator,
                    // and only rows with Status 1 are kept.
                    var payedOrderPaymentsQuery = MySqlORM.DB.Select<OrderPayments>();
                    if (reportSummaryModel.StationId > 0)
                    {
                        payedOrderPaymentsQuery.Where(o => o.Station == reportSummaryModel.StationId);
                    }
              
                    if (transactionGroupId != 0)
                    {
                        payedOrderPaymentsQuery.Where(o => o.TransactionGroupId == reportSummaryModel.TransactionGroupId);
                    }
                    payedOrderPaymentsQuery.Where(o => o.Status == 1);


                    var paymentList = payedOrderPaymentsQuery.ToList();
                    
                    reportSummaryModel.OrderPayments = paymentList;
                   
                    // Only a cached SALESPRINTER whose Id equals the header station's
                    // ReceiptPrinter is used; otherwise "No Printer!" is thrown.
                    var receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == (byte)EnumSettingDataType.SettingPrinterType.SALESPRINTER);                                    
                    
                        if (receiptPrinter != null)
                        {

                        // An empty cash history gives 400 "No Data!" even when paid payments
                        // exist. This check only runs once a printer was found.
                        if (!cashHistory.Any())
                        {
                            throw new InvalidOperationException("No Data!");
                        }

                        // Not awaited, so the 200 response is sent before printing, and exceptions
                        // thrown here do not reach the catch below.
                        Task.Run(() => {
                            LocalPrintServer localPrintServer = new LocalPrintServer();
                            PrintQueueCollection localPrinterQueues = localPrintServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });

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
                                // Case-insensitive match on the trimmed stored name. A name
                                // present both as a serial port and as a print queue builds the
                                // template twice.
                                if (s.ToLower() == receiptPrinter.PrinterName.Trim().ToLower())
                                {
                                    new SummaryReportForShiftPrintTemplate(reportSummaryModel, receiptPrinter, operators);
                                }
                            }


                        });
                    }
                        else
                        {
                        throw new InvalidOperationException("No Printer!");
                        }
                  



                    string strData = SerializeData(returnData);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(strData, myRequest, myResponse);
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
