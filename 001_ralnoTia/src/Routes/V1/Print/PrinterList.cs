/*
 * Registers a GET route that returns, as JSON, the output names available on this machine: serial
 * port names followed by local and connected print queue names. The print routes compare these
 * same names against a printer's configured PrinterName, so a client can offer only names that
 * will match. Errors return a 400 with the exception message.
 */
using Newtonsoft.Json;
using SimpleHTTP.Common;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Net;

namespace ralnoTia.Routes.V1.Print
{
    public class PrinterList : BaseRoute
    {
        /// <summary>
        /// Path from GetRoutePath for this instance; no placeholders are added.
        /// </summary>
        private string route;

        public PrinterList()
        {
            route = GetRoutePath(this);
            Route.Add(route, new HttpAction(
              (myRequest, myResponse, data) =>
              {
                  try
                  {
                      System.Printing.LocalPrintServer localPrintServer = new System.Printing.LocalPrintServer();
                      System.Printing.PrintQueueCollection printQueue;

                      // Both local queues and connections to shared printers are requested.
                      printQueue = localPrintServer.GetPrintQueues(new[] {
                                      System.Printing.EnumeratedPrintQueueTypes.Local,
                                      System.Printing.EnumeratedPrintQueueTypes.Connections });


                      var avaliavlePrinters = new System.Collections.Generic.List<string>();
                      // Serial ports come first in the list, and duplicate names are kept.
                      foreach (string printerName in System.IO.Ports.SerialPort.GetPortNames())
                      {
                          avaliavlePrinters.Add(printerName);
                      }
                      foreach (System.Printing.PrintQueue printer in printQueue)
                      {
                          avaliavlePrinters.Add(printer.Name);
                      }

                      // The list is serialized by the base class's SerializeData and written
                      // through GZipResponse.
                      string returnString = SerializeData(avaliavlePrinters);
                      
                      myResponse.WithContentType("application/json");
                      myResponse.WithCORS();
                      myResponse.WithCode(HttpStatusCode.OK);
                      GZipResponse(returnString, myRequest, myResponse);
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
            , SimpleHTTP.Common.HttpMethods.Method.GET.ToString());
        }

    }
}
