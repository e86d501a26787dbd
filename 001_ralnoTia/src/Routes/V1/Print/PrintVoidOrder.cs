/*
 * Prints a void slip for a whole order, in answer to a GET on the route path plus an order id. It
 * loads the order and all its items with their additionals and requires a StationID header that
 * names a stored station. It then matches kitchen (type 2) and packer (type 4) printers against
 * local serial port and print queue names on a background task and builds an OrderVoidTemplate for
 * each match. The reply is sent without waiting for printing, and an error raised before that
 * gives a 400 with the message.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using SimpleHTTP.Common;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Net;
using System.Printing;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;

namespace ralnoTia.Routes.V1.Print
{
	public class PrintVoidOrder : BaseRoute
	{

		private string route;

		public PrintVoidOrder()
		{

			route = GetRoutePath(this);

			Route.Add(
				route + "/{id}",
				handle,
				HttpMethods.Method.GET.ToString()
			);

		}


		private void handle(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
		{

			try
			{

				OrderListModel order = new OrderListModel();

				// The id comes from the {id} route segment, and a non-numeric value makes
				// ulong.Parse throw.
				OrderLists myOrder = MySqlORM.DB.Select<OrderLists>()
					.Where(ul => ul.Id == ulong.Parse(data["id"]))
					.ToOne();

				order.Order = myOrder;

				// Every item of the order is included whatever its status, ordered only by Sort.
				List<OrderItems> items = MySqlORM.DB.Select<OrderItems>()
					.Where(item => item.OrderId == myOrder.Id)
					.OrderBy(s => s.Sort)
					.IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id)).ToList();

				order.Items = items;

				// The station must exist for the request to succeed, though its record is not used
				// afterwards.
				string stationID = myRequest.Headers.Get("StationID");
				SettingStationLists myStation = null;

				if (stationID == null)
				{
					throw new InvalidOperationException("No Station Selected!");
				}
				else
				{
					myStation = MySqlORM.DB.Select<SettingStationLists>()
						.Where(s => s.Id == uint.Parse(stationID))
						.ToOne();

					if (myStation == null)
					{
						throw new InvalidOperationException("No Station!");
					}

				}

				List<SettingPrinterLists> kitchenPrinters = SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 2);

				// Printing runs on a background task, so the reply goes out at once, and failures
				// inside the task do not change it.
				if (kitchenPrinters != null)
				{
					// now all the work will be done 
					Task.Run(() =>
					{

						LocalPrintServer printServer = new LocalPrintServer();

						// Retrieving collection of local printer on user machine
						PrintQueueCollection PrinterCollections = printServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });

						// Port names and queue names share one list, so a configured PrinterName
						// can match either kind.
						List<string> list = new List<string>();
						string[] ports = System.IO.Ports.SerialPort.GetPortNames();


						foreach (string port in ports)
						{
							list.Add(port);
						}

						foreach (PrintQueue printer in PrinterCollections)
						{
							list.Add(printer.Name);
						}

						foreach (string printer in list)
						{
							foreach (SettingPrinterLists p in kitchenPrinters)
							{
								// Kitchen names match without regard to case once the configured
								// name is trimmed.
								if (printer.ToLower() == p.PrinterName.Trim().ToLower())
								{
									OrderVoidTemplate order1 = new OrderVoidTemplate(order, p);
								}
							}
						}

						//print for packer
						List<SettingPrinterLists> packerPrinters =
						SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 4);
						if (packerPrinters != null)
						{
							foreach (string printer in list)
							{
								foreach (SettingPrinterLists p in packerPrinters)
								{
									// A packer printer prints only when its comma-separated
									// Package list holds the order type exactly, for example "2,4"
									// for type 4, and its trimmed name matches with case kept.
									string[] packagesToPrint = p.Package.Split(',').ToList().ToArray();
									//check if match
									if (packagesToPrint.Contains(order.Order.OrderType.ToString()))
									{
										//check for match from printerName
										if (printer == p.PrinterName.Trim())
										{
											OrderVoidTemplate order2 = new OrderVoidTemplate(order, p);
										}
									}
								}
							}
						}

					});
				}

				// Success returns an empty body with status 200.
				myResponse.WithContentType("application/json");
				myResponse.WithCORS();
				myResponse.WithCode(HttpStatusCode.OK);
				myResponse.AsText($"", "text/html");

			}
			catch (Exception e)
			{
				myResponse.WithContentType("application/json");
				myResponse.WithCORS();
				myResponse.WithCode(HttpStatusCode.BadRequest);
				GZipResponse(e.Message, myRequest, myResponse);

			}

		}

	}

}
