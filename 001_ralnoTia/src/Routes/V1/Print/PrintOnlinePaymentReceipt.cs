/*
 * Registers a POST route that prints a payment receipt for an online order. The handler parses the
 * body into a JObject and hands everything to PaymentReceipt. That method reads the ids, loads the
 * station and, for PaymentType 1, builds an OrderListModel from the OnlineOrders row and its
 * OnlineOrderPayments mapped to OrderPayments. It then reloads and checks the station, fetches a
 * terminal profile only for PaymentMethod 1, selects the station's type-1 receipt printer and
 * starts a background task that builds a PaymentReceiptTemplate when that printer's name is found
 * on the machine. PaymentReceipt writes the success response itself. Its exceptions propagate to
 * the route handler's catch and become a 400.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHTTP.Common;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintOnlinePaymentReceipt : BaseRoute
    {
        /// <summary>
        /// Path from GetRoutePath for this instance; no placeholders are added.
        /// </summary>
        private string route;

        public PrintOnlinePaymentReceipt()
        {
            route = GetRoutePath(this);
            Route.Add(route, new HttpAction(
              (myRequest, myResponse, data) =>
              {
                  try
                  {
                      using (Stream body = myRequest.InputStream)
                      {
                          using (System.IO.StreamReader reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                          {
                              string json = reader.ReadToEnd();
                              JObject myParams = JsonConvert.DeserializeObject<JObject>(json);

                              // Nothing follows this call because PaymentReceipt writes the 200
                              // response itself.
                              PaymentReceipt(myRequest, myResponse, data, myParams);
                          }
                      }
                  }
                  catch (Exception ex)
                  {
                      myResponse.WithContentType("application/json");
                      myResponse.WithCORS();
                      myResponse.WithCode(HttpStatusCode.BadRequest);
                      GZipResponse(ex.Message, myRequest, myResponse);
                  }
              }
            )
            , SimpleHTTP.Common.HttpMethods.Method.POST.ToString());
        }
        /// <summary>
        /// Requires PaymentMethod, PaymentType, SplitId, OrderId and PaymentId in the body, each
        /// parseable as uint. A missing key makes GetValue return null and ToString throw, and a
        /// non-numeric value makes uint.Parse throw. Either way the caller's catch sends a 400
        /// before any database work.
        /// </summary>
        private void PaymentReceipt(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data, JObject myParams)
        {
            uint PaymentMethod = uint.Parse(myParams.GetValue("PaymentMethod").ToString());
            uint PaymentType = uint.Parse(myParams.GetValue("PaymentType").ToString());
            uint SplitId = uint.Parse(myParams.GetValue("SplitId").ToString());
            uint OrderId = uint.Parse(myParams.GetValue("OrderId").ToString());
            uint PaymentId = uint.Parse(myParams.GetValue("PaymentId").ToString());
            // SplitTitle is the only optional field; when it is absent, it becomes an empty
            // string.
            string splitTitle = myParams.GetValue("SplitTitle") == null ? "" : myParams.GetValue("SplitTitle").ToString();

            string authorization = myRequest.Headers.Get("Authorization");
            string token = JWT_Token.GetToken(authorization);
            string stationID = myRequest.Headers.Get("StationID");
            SettingTerminalLists myTerminalProfile = null;
            SettingStationLists myStation = null;

            if (stationID == null)
            {
                throw new InvalidOperationException("No Station Selected!");
            }

            // This first lookup supplies the station name for the online order copy. The null
            // check only happens after the second lookup further down.
            myStation = MySqlORM.DB
              .Select<SettingStationLists>()
                .Where(s => s.Id == uint.Parse(stationID))
                .ToOne();

            OrderListModel order = new OrderListModel();
            // The whole request body travels with the model, so the template can read fields
            // beyond the ones parsed here.
            order.RequestParams = myParams;
            // Only PaymentType 1 fills Order and Payments. For any other value, the model reaches
            // the template with those left at their defaults.
            if (PaymentType == 1)
            {
                order.PaymentType = 1;

                // OrderId is matched against OnlineOrders, not OrderLists.
                var orderOnline = MySqlORM.DB
                      .Select<OnlineOrders>()
                          .Where(ul => ul.Id == OrderId)
                      .ToOne();

                // The online order is copied into an OrderLists so that the template receives the
                // same order type as for in-store orders. ServerTag is a fixed text, and Station
                // holds the station's name.
                OrderLists my = new OrderLists();
                my.Id = orderOnline.Id;
                my.Tips = orderOnline.Tips;
                my.Total = orderOnline.Total;
                my.Subtotal = orderOnline.Subtotal;
                my.Tax = orderOnline.Tax;
                my.CreatedAt = orderOnline.OrderDate;
                my.ServerTag = "Unknow";
                my.Station = myStation.Name;
                // Status becomes 1 when Payid has any text and 0 when it is null or "".
                if (string.IsNullOrEmpty(orderOnline.Payid))
                {
                    my.Status = 0;
                }
                else
                {
                    my.Status = 1;
                }
                order.Order = my;

                // Methods 1 and 6 keep type-1 payments with status 1 for the order. PaymentId and
                // SplitId narrow the result only when nonzero. For example, PaymentId 0 with
                // SplitId 3 yields every status-1, type-1 payment of split 3.
                if (PaymentMethod == 1 || PaymentMethod == 6)
                {
                    FreeSql.ISelect<OnlineOrderPayments> selectStatus1 = MySqlORM.DB.Select<OnlineOrderPayments>();
                    // Each Where call adds a condition to the same select object, so the
                    // conditions combine without reassigning the variable.
                    selectStatus1.Where(a => a.Type == 1);                
                    selectStatus1.Where(item => item.OrderId == OrderId);
                    if (PaymentId != 0)
                    {
                        selectStatus1.Where(item => item.Id == PaymentId);
                    }
                    if (SplitId != 0)
                    {
                        selectStatus1.Where(item => item.SplitId == SplitId);
                    }

                    selectStatus1.Where(item => item.Status == 1);

                    List<OnlineOrderPayments> payments = selectStatus1.ToList();                   

                    List<OrderPayments> payments1 = new List<OrderPayments>();

                    foreach (OnlineOrderPayments p in payments)
                    {

                        // Each online payment is converted to an OrderPayments through MapperCopy,
                        // so the template sees a single payment type.
                        var myPayment = HelperFunctions.MapperCopy<OrderPayments, OnlineOrderPayments>(p, null);
                        payments1.Add(myPayment);
                    }
                    order.Payments = payments1;
                }

                // Method 2 uses neither SplitId nor the status filter. It returns every type-1
                // payment of the order, or only the one matching a nonzero PaymentId, whatever its
                // status.
                if (PaymentMethod == 2)
                {
                    FreeSql.ISelect<OnlineOrderPayments> selectStatus1 = MySqlORM.DB.Select<OnlineOrderPayments>();
                    selectStatus1.Where(a => a.Type == 1);
                    selectStatus1.Where(item => item.OrderId == OrderId);
                    if (PaymentId != 0)
                    {
                        selectStatus1.Where(item => item.Id == PaymentId);
                    }

                    List<OnlineOrderPayments> payments = selectStatus1.ToList();

                    List<OrderPayments> payments2 = new List<OrderPayments>();
                    foreach (OnlineOrderPayments p in payments)
                    {
                        var myPayment = HelperFunctions.MapperCopy<OrderPayments, OnlineOrderPayments>(p, null);
                        payments2.Add(myPayment);
                    }
                    order.Payments = payments2;
                }

            }


            if (stationID == null)
            {
                throw new InvalidOperationException("No Station Selected!");
            }

            // The station is queried a second time. This result is the one that is null-checked
            // and then attached to the model.
            myStation = MySqlORM.DB
              .Select<SettingStationLists>()
                .Where(s => s.Id == uint.Parse(stationID))
                .ToOne();

            if (myStation == null)
            {
                throw new InvalidOperationException("No Station!");
            }
            // A terminal profile is required only for PaymentMethod 1, and a missing one stops the
            // request with a 400 before printing. All other methods pass null to the template.
            if (PaymentMethod == 1)
            {
                myTerminalProfile = MySqlORM.DB
                      .Select<SettingTerminalLists>()
                        .Where(t => t.Id == myStation.Terminal)
                        .ToOne();

                if (myTerminalProfile == null)
                {
                    throw new InvalidOperationException("No Terminal Selected!");
                }
            }
            else
            {
                myTerminalProfile = null;
            }


            order.Station = myStation;



            // The receipt printer must match the station's ReceiptPrinter id and have Type 1.
            SettingPrinterLists receiptPrinter = SettingListCache.SettingPrinterLists.Find(
              p => p.Id == myStation.ReceiptPrinter && p.Type == 1
              );

            if (receiptPrinter != null)
            {
                // The task is not awaited. Its exceptions are not observed by the route handler,
                // and the 200 below is sent regardless of the print outcome.
                Task.Run(() =>
                   {
                       System.Printing.LocalPrintServer localPrintServer = new System.Printing.LocalPrintServer();
                       System.Printing.PrintQueueCollection printQueue;

                       printQueue = localPrintServer.GetPrintQueues(new[] {
                                      System.Printing.EnumeratedPrintQueueTypes.Local,
                                      System.Printing.EnumeratedPrintQueueTypes.Connections });



                       var avaliavlePrinters = new System.Collections.Generic.List<string>();
                       // Serial port names go into the list first, then print queue names, so both
                       // kinds of configured name can match.
                       foreach (string printerName in System.IO.Ports.SerialPort.GetPortNames())
                       {
                           avaliavlePrinters.Add(printerName);
                       }
                       foreach (System.Printing.PrintQueue printer in printQueue)
                       {
                           avaliavlePrinters.Add(printer.Name);
                       }
                       foreach (string x in avaliavlePrinters)
                       {
                           // The comparison is exact and case-sensitive, with only the configured
                           // name trimmed. If the same name appears twice in the list, the
                           // template is built twice.
                           if (x == receiptPrinter.PrinterName.Trim())
                           {
                               // The result is unused, so the template's constructor must produce
                               // any output.
                               var report = new PrintTemplate.PaymentReceiptTemplate(order, receiptPrinter, myTerminalProfile);
                           }
                       }

                   });
            }
            else
            {
                throw new InvalidOperationException("No Printer!");
            }
            // Success is reported as soon as the task has been started.
            myResponse.WithContentType("application/json");
            myResponse.WithCORS();
            myResponse.WithCode(HttpStatusCode.OK);
            myResponse.AsText("", "text/html");
        }
    }
}
