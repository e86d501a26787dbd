/*
 * Registers a POST route ending in an id segment that prints a batch report on the calling
 * station's receipt printer. The handler reads the JSON body into a ReportBatchRequestModel and
 * resolves the station from the StationID header through the database. It then picks a type-1
 * printer from the cached printer list whose Id equals the station's ReceiptPrinter. The id,
 * printer and parameters go to BPrintBatch.PrintBatchReport on the request thread. A failure
 * inside the try block becomes a 400 carrying the exception message, and success returns a 200
 * with an empty body.
 */
using Newtonsoft.Json;
using SimpleHTTP.Common;
using SimpleHttp;
using System;
using System.IO;
using System.Net;
using ralnoTia.BLL;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models.Report;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintBatch : BaseRoute
    {
        /// <summary>
        /// Holds the path returned by GetRoutePath for this instance; the registered pattern
        /// appends "/{id}" to it.
        /// </summary>
        private string route;

        public PrintBatch()
        {
            route = GetRoutePath(this);
            // The "{id}" placeholder arrives as data["id"] and is passed as a string straight to
            // PrintBatchReport.
            Route.Add(route + "/{id}", new HttpAction(
              (myRequest, myResponse, data) =>
              {
                  using (Stream body = myRequest.InputStream)
                  {
                      using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                      {
                          string json = reader.ReadToEnd();
                          ReportBatchRequestModel myParams = JsonConvert.DeserializeObject<ReportBatchRequestModel>(json);

                          try
                          {

                              // The station comes only from this header, so a request without it
                              // stops here before any database query.
                              string stationID = myRequest.Headers.Get("StationID");
                              SettingStationLists myStation = null;

                              if (stationID == null)
                              {
                                  throw new InvalidOperationException("No Station Selected!");
                              }

                              // uint.Parse throws on a non-numeric or negative header such as
                              // "abc" or "-1", and the catch below turns that into a 400.
                              myStation = MySqlORM.DB
                                .Select<SettingStationLists>()
                                  .Where(s => s.Id == uint.Parse(stationID))
                                  .ToOne();

                              if (myStation == null)
                              {
                                  throw new InvalidOperationException("No Station!");
                              }

                              // The printer must match the station's ReceiptPrinter id and also
                              // have Type 1. It is looked up in the in-memory cache, not the
                              // database.
                              SettingPrinterLists receiptPrinter = SettingListCache.SettingPrinterLists.Find(
                                p => p.Id == myStation.ReceiptPrinter && p.Type == 1
                                 );

                              if (receiptPrinter != null)
                              {

                                  // Printing runs synchronously here, unlike the other print
                                  // routes, so the 200 is only written after PrintBatchReport
                                  // returns, and its exceptions become a 400.
                                  BPrintBatch.PrintBatchReport(data["id"], receiptPrinter, myParams);
                              }
                              else
                              {
                                  throw new InvalidOperationException("No Printer!");
                              }
                              
                              myResponse.WithContentType("application/json");
                              myResponse.WithCORS();
                              myResponse.WithCode(HttpStatusCode.OK);
                              myResponse.AsText("", "text/html");
                          }
                          catch (Exception ex)
                          {
                              myResponse.WithContentType("application/json");
                              myResponse.WithCORS();
                              myResponse.WithCode(HttpStatusCode.BadRequest);
                              // The exception message becomes the response body and is written
                              // through GZipResponse.
                              GZipResponse(ex.Message, myRequest, myResponse);
                          }
                      }
                  }
              }
            )
            , SimpleHTTP.Common.HttpMethods.Method.POST.ToString());
        }

    }
}
