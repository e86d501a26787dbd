/*
 * Registers a GET handler on this class's route that returns the machine's serial port names as a
 * JSON array. The reply is gzipped and carries CORS headers. If anything throws, the exception
 * message is sent with status 400 instead.
 */
using SimpleHttp;
using SimpleHTTP.Common;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Common
{
  public class COMList : BaseRoute
  {
    private string route;

    public COMList()
    {
      route = GetRoutePath(this);

      SimpleHttp.Route.Add($"{route}", (request, response, data) =>
      {
        try
        {
          // The names are copied into a list in the order GetPortNames returns them. With no
          // ports, the reply is an empty JSON array.
          string[] ports = SerialPort.GetPortNames();
          List<string> cmbPrinters = new List<string>();
          foreach (string printerName in ports)
          {
            cmbPrinters.Add(printerName.ToString());
          }

          string json = SerializeData(cmbPrinters);

          response.WithContentType("application/json");
          response.WithCORS();
          response.WithCode(HttpStatusCode.OK);
          GZipResponse(json, request, response);
        }
        catch (Exception ex)
        {
          response.WithContentType("application/json");
          response.WithCORS();
          response.WithCode(HttpStatusCode.BadRequest);
          GZipResponse(ex.Message, request, response);
        }
      }, HttpMethods.Method.GET.ToString());

    }
  }
}
