/*
 * Registers a POST endpoint that prints a per-user shift summary and, when ShiftId is 0, closes
 * the open shift. The JSON body is read as a ReportShiftModel. Orders for its ShiftId, and for its
 * operator if one is given, are loaded onto the model along with paid payments for that ShiftId,
 * and each payment gets its order's ticket number. When ShiftId is 0, a background task totals the
 * payments, inserts a ShiftLists row and moves every unassigned order and payment into it. A
 * second background task prints SummaryReportForUserShiftPrintTemplate on the header station's
 * receipt printer.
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
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum.SettingEnum;
using ralnoTia.GlobalCache;
using ralnoTia.PrintTemplate;
using uServeRetail.Models.Report;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintUserShiftSummaryReport : BaseRoute
    {
        private string route;
        public PrintUserShiftSummaryReport()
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

                        // Header and station are checked before any query, and a failure answers
                        // 400 with its message; a non-numeric header makes uint.Parse throw with
                        // the same result.
                        throw new InvalidOperationException("No Station Selected!");
                    }
                    else
                    {
                        myStation = MySqlORM.DB.Select<SettingStationLists>()
                      .Where(s => s.Id == uint.Parse(stationID)).ToOne();
                    }
                    if (myStation == null)
                    {
                        throw new InvalidOperationException("No Station!");
                    }


                    // returnData is never filled, so a successful call returns an empty serialized
                    // dictionary.
                    Dictionary<string, decimal> returnData = new Dictionary<string, decimal>();
                    uint operatorId = 0;
                    string operators = null;

                    var OrderListsQuery = MySqlORM.DB.Select<OrderLists>();

                    // A non-zero operator id narrows the orders and resolves to a display name
                    // through OperatorCache; payments are not filtered by operator.
                    if (reportSummaryModel.OperatorId != 0)
                    {
                        operatorId = reportSummaryModel.OperatorId;
                        OrderListsQuery.Where(d => d.OperatorId == operatorId);

                        if (OperatorCache.Operator.Find(p => p.Id == operatorId) != null)
                        {
                            operators = OperatorCache.Operator.Find(p => p.Id == operatorId).Name;
                        }
                    }
                    // ShiftId 0 selects orders not yet assigned to a shift, which form the open
                    // shift that is closed further down.
                    OrderListsQuery.Where(o => o.ShiftId == reportSummaryModel.ShiftId);

                    var orderList = OrderListsQuery.ToList();

                    
                    reportSummaryModel.OrderLists = orderList;

                    var payedOrderPaymentsQuery = MySqlORM.DB.Select<OrderPayments>();
                    payedOrderPaymentsQuery.Where(o => o.ShiftId == reportSummaryModel.ShiftId);
                    // Only payments with Status 1 are loaded, totalled and printed.
                    payedOrderPaymentsQuery.Where(o => o.Status == 1);


                    var paymentList = payedOrderPaymentsQuery.ToList();
                    // One extra query per payment: the order is fetched by p.OrderId and its
                    // TicketNum copied into RefNum. If the order is missing, RefNum keeps its
                    // loaded value.
                    foreach (var p in paymentList)
                    {
                        var order = MySqlORM.DB.Select<OrderLists>(p.OrderId).ToOne();
                        if (order != null) p.RefNum = order.TicketNum;
                    }
                    reportSummaryModel.OrderPayments = paymentList;
                    // Not awaited and started before the printer check. The shift is therefore
                    // closed even when the request then fails with "No Printer!", and errors here
                    // never reach the catch.
                    Task.Run(() => {
                        if (reportSummaryModel.ShiftId == 0)
                        {
                            // Totals come from the Status 1 payments only. For example, payments
                            // of 10 cash, 5 credit card and 3 by another method give Total 18,
                            // Cash 10, Credit 5 and Ebt 0.
                            var Total = paymentList.Sum(p => p.Paid);
                            var Cash = paymentList.FindAll(p => p.PaymentMethod == (byte)Enum.PaymentType.Types.Cash).Sum(p => p.Paid);
                            var CreditCard = paymentList.FindAll(p => p.PaymentMethod == (byte)Enum.PaymentType.Types.Credit_Card).Sum(p => p.Paid);
                            var Ebt = paymentList.FindAll(p => p.PaymentMethod == (byte)Enum.PaymentType.Types.EBT).Sum(p => p.Paid);
                            var Tax = paymentList.Sum(p => p.Tax);
                

                            // StationId is the header value converted again; it already parsed as
                            // a uint above, so this conversion succeeds.
                            ShiftLists shiftLists = new ShiftLists()
                            {
                                Total = Total,
                                Cash = Cash,
                                Credit = CreditCard,
                                Ebt = Ebt,
                                Tax = Tax,
                                OperatorId = operatorId,
                                Status = 1,
                                StationId = Convert.ToUInt32(stationID),
                            };
                            // Insert returns the stored row, whose Id becomes the shift number
                            // written below.
                            var shift = MySqlORM.DB.GetRepository<ShiftLists>().Insert(shiftLists);
                            // These updates match every row with ShiftId 0, with no operator,
                            // station or status filter, so rows left out of the totals also move
                            // into the new shift.
                            MySqlORM.DB.Update<OrderPayments>().Where(p => p.ShiftId == 0).Set(p => p.ShiftId == shift.Id).ExecuteAffrows();
                            MySqlORM.DB.Update<OrderLists>().Where(p => p.ShiftId == 0).Set(p => p.ShiftId == shift.Id).ExecuteAffrows();
                        }


                    });
                    var receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == (byte)EnumSettingDataType.SettingPrinterType.SALESPRINTER);

                    if (receiptPrinter != null)
                    {

                        // Runs alongside the shift-closing task and prints from the model filled
                        // above, which still holds ShiftId 0 and the lists loaded before closing.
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
                                // Case-insensitive match on the trimmed stored name. Each matching
                                // port or queue name builds the template once, so a name listed
                                // twice prints twice.
                                if (s.ToLower() == receiptPrinter.PrinterName.Trim().ToLower())
                                {
                                    new SummaryReportForUserShiftPrintTemplate(reportSummaryModel, receiptPrinter, operators);
                                }
                            }


                        });
                    }
                    else
                    {
                        // This is thrown after the shift-closing task has already been started.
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
