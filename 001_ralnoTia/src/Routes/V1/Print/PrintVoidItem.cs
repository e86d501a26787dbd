/*
 * Prints void slips for chosen items of one order, in answer to a GET on the route path plus an
 * order id. The request body holds a JSON list of voided items: their ids pick rows of the order,
 * their quantities replace the ordered quantities, and the first note becomes the void note. The
 * handler requires a StationID header that names a stored station. It then starts a background
 * task that matches configured kitchen (type 2) and packer (type 4) printers against local serial
 * port and print queue names and builds templates for each match. One shared OrderListModel has
 * its Items swapped between the void items and the full order items as packer options are read, so
 * the order of those steps decides what each slip lists.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using SimpleHTTP.Common;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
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
	public class PrintVoidItem : BaseRoute
	{

		private string route;

		public PrintVoidItem()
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
				using (var inputStream = myRequest.InputStream)
				using (var sr = new StreamReader(inputStream, myRequest.ContentEncoding))
				{

					// The body is read even though the route is registered for GET, and an empty
					// or malformed body makes the following steps throw, which ends in the 400
					// reply.
					string content = sr.ReadToEnd();

					VoidItemModel orderData = JsonConvert.DeserializeObject<VoidItemModel>(content);

					List<OrderVoidLists> list = orderData.OrderVoidLists;

					uint[] voidItems = list.Select(t => t.OrderItemId).ToArray();


					// Only the first entry's note is kept, and an empty void list makes First
					// throw.
					string voidNote = list.Select(t => t.Notes).Take(1).First();

					OrderListModel order = new OrderListModel();

					// data["id"] comes from the {id} route segment, and a non-numeric id makes
					// ulong.Parse throw.
					OrderLists myOrder = MySqlORM.DB.Select<OrderLists>()
						.Where(ul => ul.Id == ulong.Parse(data["id"]))
						.ToOne();

					order.Order = myOrder;
					order.VoidNote = voidNote;

					List<OrderItems> myItems = MySqlORM.DB.Select<OrderItems>()
						.Where(item => item.OrderId == myOrder.Id)
						.Where(a => voidItems.Contains(a.Id))
						.OrderBy(s => s.Sort)
						.IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id)).ToList();

					List<OrderItems> myVoidItems = new List<OrderItems>();

					// Each fetched item takes the quantity being voided in place of its ordered
					// quantity, so an item ordered 3 times and voided once prints with 1.
					foreach (OrderItems item in myItems)
					{
						foreach (OrderVoidLists t in list)
						{
							if (item.Id == t.OrderItemId)
							{
								item.Quantity = t.Quantity;
								myVoidItems.Add(item);
							}
						}
					}

					// Each call is made on allItemsSelect itself, so the filter, both orderings
					// and the additionals all apply to the one query that ToList runs.
					ISelect<OrderItems> allItemsSelect = MySqlORM.DB.Select<OrderItems>();

					allItemsSelect.Where(item => item.OrderId == myOrder.Id);
					allItemsSelect.OrderBy(s => s.Course);
					allItemsSelect.OrderBy(s => s.Sort);
					allItemsSelect.IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id));

					List<OrderItems> items = allItemsSelect.ToList();

					// orderItems keeps only status 0, while orderPackerItems keeps every status
					// from 0 up. The packer option below chooses between them.
					List<OrderItems> orderItems = items.Where(i => i.Status == 0).ToList();
					List<OrderItems> orderPackerItems = items.Where(i => i.Status >= 0).ToList();

					 // The header is required and must parse as a uint that matches a stored
					 // station, or the handler throws and replies 400.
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

					// The printing runs on a background task, so the reply below is sent before it
					// finishes, and an exception inside the task never reaches the catch block.
					if (kitchenPrinters != null)
					{
						// now all the work will be done 
						Task.Run(() =>
						{

							LocalPrintServer printServer = new LocalPrintServer();

							// Retrieving collection of local printer on user machine
							PrintQueueCollection PrinterCollections = printServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });

							// Serial port names and print queue names go into one list, so a
							// configured PrinterName can match either kind.
							List<string> list1 = new List<string>();
							string[] ports = System.IO.Ports.SerialPort.GetPortNames();


							foreach (string port in ports)
							{
								list1.Add(port);
							}

							foreach (PrintQueue printer in PrinterCollections)
							{
								list1.Add(printer.Name);
							}

							foreach (string printer in list1)
							{
								foreach (SettingPrinterLists p in kitchenPrinters)
								{
									// The match ignores case and trims the configured name. The
									// template is not kept, so any work it does happens when it is
									// built.
									if (printer.ToLower() == p.PrinterName.Trim().ToLower())
									{
										order.Items = myVoidItems;
										OrderItemVoidTemplate or = new OrderItemVoidTemplate(order, p);
									}
								}
							}

							//print for packer
							List<SettingPrinterLists> packerPrinters =
							SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 4);
							if (packerPrinters != null)
							{
								foreach (string printer in list1)
								{
									foreach (SettingPrinterLists p in packerPrinters)
									{
										// Package is a comma-separated list of order types, and
										// the printer name must then match exactly with case kept.
										// For example, "1,3" matches order type 3, but "1, 3"
										// yields " 3" and does not.
										string[] packagesToPrint = p.Package.Split(',').ToList().ToArray();
										//check if match
										if (packagesToPrint.Contains(order.Order.OrderType.ToString()))
										{
											//check for match from printerName
											if (printer == p.PrinterName.Trim())
											{

												// When the option is missing, order.Items keeps
												// whatever was set last. That is the void items if a
												// kitchen printer matched, and otherwise the void items too.
												if (order.Items == null)
												{
													order.Items = myVoidItems;
												}
												// A Status of 0 selects every item with status 0 or
												// more. Any other status selects only status 0
												// items.
												SettingConfigOptions Packerincrement = SettingListCache.SettingConfigOptions.Find(t => t.Title.ToLower() == "packerItemIncrement".ToLower());
												if (Packerincrement != null)
												{
													int? optionsValue = Packerincrement.Status;
													if (optionsValue == 0)
													{
														order.Items = orderPackerItems;
													}
													else {
														order.Items = orderItems;
													}
													
												}

												// print packer;
												if (order.Items.Count() > 0)
												{

													// The packer slip prints only when the request asks
													// for it and some items are selected.
													if (orderData.IsPrintPacker)
													{
														PackageTemplate package = new PackageTemplate(order, p);
													}


												}

												// Only a Status of 1 resets the list to the void
												// items. Otherwise the void slip lists the order
												// items chosen above.
												SettingConfigOptions settingoptions = SettingListCache.SettingConfigOptions.Find(t => t.Title.ToLower() == "printVoidPacker".ToLower());
												if (settingoptions != null)
												{
													int? optionsValue = settingoptions.Status;
													if (optionsValue == 1)
													{

														order.Items = myVoidItems;
													}
												}


												if (order.Items.Count() == 0)
												{
													continue;
												}

												// The packer printer's id is appended to each item's
												// Printer list, so "2,5" with id 7 becomes "2,5,7".
												// Repeated matches append again to the same items.
												foreach (OrderItems item in order.Items)
												{
													List<string> printerList = item.Printer.Split(',').ToList();

													printerList.Add(p.Id.ToString());

													item.Printer = string.Join(",", printerList);
												}

												OrderItemVoidTemplate template = new OrderItemVoidTemplate(order, p);

											}
										}
									}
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
					myResponse.AsText($"", "text/html");

				}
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
