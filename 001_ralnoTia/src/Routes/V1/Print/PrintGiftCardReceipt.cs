/*
 * Registers a POST route that prints a gift card receipt on the calling station's receipt printer.
 * The handler reads ReceiptID from the JSON body, checks the StationID header and the station row,
 * loads the GiftCardHistories record with that id, and picks the station's type-1 receipt printer
 * from the cache. Printing is started on a background task. That task gathers serial port names
 * and local and connected print queue names, and builds a GiftCardReceiptTemplate only if one of
 * those names equals the configured printer name. The 200 is written without waiting for the task.
 * Every error raised before the task starts becomes a 400 with the exception message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHTTP.Common;
using SimpleHttp;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintGiftCardReceipt : BaseRoute
    {
        /// <summary>
        /// Path from GetRoutePath for this instance; this route adds no placeholders.
        /// </summary>
        private string route;

        public PrintGiftCardReceipt()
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
                              // The body is read as a loose JObject, and only ReceiptID is taken
                              // from it.
                              JObject abc = JsonConvert.DeserializeObject<JObject>(json);

                              // JObject.GetValue returns null for a missing key, so a body without
                              // ReceiptID throws at ToString. A value like "-5" or "x" throws in
                              // uint.Parse. Both end in the 400 branch.
                              uint receiptID = uint.Parse(abc.GetValue("ReceiptID").ToString());

                              // The station must exist before the receipt is looked up, so a bad
                              // station is reported ahead of a missing receipt.
                              string stationID = myRequest.Headers.Get("StationID");
                              SettingStationLists myStation = null;

                              if (stationID == null)
                              {
                                  throw new InvalidOperationException("No Station Selected!");
                              }

                              myStation = MySqlORM.DB
                                .Select<SettingStationLists>()
                                  .Where(s => s.Id == uint.Parse(stationID))
                                  .ToOne();

                              if (myStation == null)
                              {
                                  throw new InvalidOperationException("No Station!");
                              }

                              // Lookup is by primary key. This check runs before the printer
                              // check, so when both are missing the client sees "NO Data!".
                              var receipt = MySqlORM.DB
                                    .Select<GiftCardHistories>()
                                        .Where(g => g.Id == receiptID)
                                    .ToOne();                    
                                           
                              if (receipt == null) throw new InvalidOperationException("NO Data!");

                              // The printer must match both the station's ReceiptPrinter id and
                              // Type 1, and it is taken from the cached list.
                              SettingPrinterLists receiptPrinter = SettingListCache.SettingPrinterLists.Find(
                                 p => p.Id == myStation.ReceiptPrinter && p.Type == 1
                                  );

                              if (receiptPrinter != null)
                              {
                                  // The task is not awaited. Exceptions thrown inside it never
                                  // reach the catch below, and the client gets a 200 whether or
                                  // not anything prints.
                                  Task.Run(() =>
                                     {
                                         System.Printing.LocalPrintServer localPrintServer = new System.Printing.LocalPrintServer();
                                         System.Printing.PrintQueueCollection printQueue;

                                         printQueue = localPrintServer.GetPrintQueues(new[] {
                                      System.Printing.EnumeratedPrintQueueTypes.Local,
                                      System.Printing.EnumeratedPrintQueueTypes.Connections });



                                         var avaliavlePrinters = new System.Collections.Generic.List<string>();
                                         // Serial port names such as "COM3" are added, so a
                                         // printer configured by port name can match as well as
                                         // one configured by queue name.
                                         foreach (string printerName in System.IO.Ports.SerialPort.GetPortNames())
                                         {
                                             avaliavlePrinters.Add(printerName);
                                         }
                                         // Local and connected queue names follow the port names
                                         // in the same list.
                                         foreach (System.Printing.PrintQueue printer in printQueue)
                                         {
                                             avaliavlePrinters.Add(printer.Name);
                                         }
                                         foreach (string x in avaliavlePrinters)
                                         {
                                             // Only the configured name is trimmed, and the
                                             // comparison is exact and case-sensitive. A
                                             // configured "Receipt " matches a queue named
                                             // "Receipt", but "receipt" does not. If a port and a
                                             // queue share the name, the template is built twice.
                                             if (x == receiptPrinter.PrinterName.Trim())
                                             {
                                                 // The constructed object is not used afterwards, so
                                                 // any output must come from the template's
                                                 // constructor.
                                                 var report = new PrintTemplate.GiftCardReceiptTemplate(receipt, receiptPrinter);
                                             }
                                         }

                                     });
                              }
                              else
                              {
                                  throw new InvalidOperationException("No Printer!");
                              }

                              myResponse.WithContentType("application/json");
                              myResponse.WithCORS();
                              myResponse.WithCode(HttpStatusCode.OK);
                              // Success answers with an empty body, sent as soon as the task has
                              // been started.
                              myResponse.AsText("", "text/html");
                          }
                      }
                  }
                  catch (Exception ex)
                  {
                      myResponse.WithContentType("application/json");
                      myResponse.WithCORS();
                      myResponse.WithCode(HttpStatusCode.BadRequest);
                      // The exception message is the body, written through GZipResponse.
                      GZipResponse(ex.Message, myRequest, myResponse);
                  }
              }
            )
            , SimpleHTTP.Common.HttpMethods.Method.POST.ToString());
        }
    }
}
