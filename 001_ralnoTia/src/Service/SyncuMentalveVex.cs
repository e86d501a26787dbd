/*
 * Pulls pending online orders from a remote API and stores each one as a local order with its
 * payment, items and options, then prints it in the background. RunAsync posts to the configured
 * endpoint with store and token headers, deserializes the reply and hands each order value to
 * CreateOrder. CreateOrder does all database writes in one transaction, merging into an open bill
 * when the table already has one, and records the saved id in OrderId. AutoPrintOrder then reads
 * that order back on a worker task, sends it to the matching kitchen and packing printers, and
 * updates item and order send states.
 */
using Cuture.Http;
using FreeSql;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using uServe.Utils;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity.Menus;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.Tables;
using ralnoTia.Entity.User;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.Models.JsonObject.OnlineOrder;
using ralnoTia.PrintTemplate;
using Value = ralnoTia.Models.JsonObject.OnlineOrder.Value;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Printing;

namespace ralnoTia.Service
{
	public class SyncuMentalveVex
	{
		/// <summary>
		/// Set inside the CreateOrder transaction and read right after it to choose which order
		/// AutoPrintOrder prints.
		/// </summary>
		private uint OrderId { get; set; }


		/// <summary>
		/// Static, so one run at a time across every instance of this class.
		/// </summary>
		private static readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
		public async Task RunAsync()
		{
			// A zero timeout makes an overlapping call return at once instead of queueing behind
			// the run in progress.
			if (!await semaphore.WaitAsync(0))
				return;

			try
			{
				var url = daldeTroOrderSettingCache.API;
				var token = daldeTroOrderSettingCache.Token;
				var storeId = daldeTroOrderSettingCache.StoreId;

				var request = url.CreateHttpRequest();
				request.Method = HttpMethod.Post;

				request.Headers.Add("storeId", storeId);
				request.Headers.Add("token", token);
				var response = await request.TryGetAsStringAsync();
				if (response.Data != null && response.ResponseMessage.StatusCode == HttpStatusCode.OK)
				{
					// The error handler marks every JSON error as handled, so malformed fields are
					// skipped and do not throw.
					var MyOrder = JsonConvert.DeserializeObject<ralnoTia.Models.JsonObject.OnlineOrder.Orders>(response.Data, new JsonSerializerSettings
					{
						Error = (se, ev) =>
						{
							ev.ErrorContext.Handled = true;
						}
					});
					if (MyOrder != null && MyOrder.Data.Values.Count > 0 && MyOrder.Success)
					{
						foreach (Value order in MyOrder.Data.Values)
						{
							CreateOrder(order);

						}

					}
				}
			}
			catch (Exception ex)
			{
				Logger.Exception(ex.Message);
			}
			finally
			{
				semaphore.Release();
			}
		}

		private void CreateOrder(ralnoTia.Models.JsonObject.OnlineOrder.Value Order)
		{
			DB.Transaction(() =>
			{
				// The ticket row is read once per order so that the daily counter rollover happens
				// before the order is numbered.
				Entity.Setting.SettingTickets ticket = DB.Select<Entity.Setting.SettingTickets>().ToOne();

				//Orders and Tickets
				if (DateTime.Compare(DateTime.Now, ticket.ResetTime) > 0)
				{
					// Moves ResetTime to the next occurrence after now. For example, with
					// ResetTime at 04:00 on day D and now at 10:00 on day D+2, span.Days is 2 and
					// the new ResetTime is 04:00 on day D+3; the counter goes back to InitNumber -
					// 1.
					TimeSpan span = DateTime.Now.Subtract(ticket.ResetTime);

					DB.Update<Entity.Setting.SettingTickets>(ticket.Id)
						.Set(t => t.ResetTime, ticket.ResetTime.AddDays(span.Days + 1))
						.Set(t => t.CurrentNumber == t.InitNumber - 1)
						.ExecuteAffrows();
				}

				Entity.Order.OrderLists OnlineOrder = new Entity.Order.OrderLists();

				OnlineOrder.Platform = 0;
				OnlineOrder.OrderType = 1;

				OnlineOrder.Subtotal = Order.Subtotal;
				OnlineOrder.ServiceFee = Order.CustomFees?.Total ?? 0;
				OnlineOrder.DeliveryFee = Order.DeliveryFees;
				OnlineOrder.Tax = Order.Tax;
				OnlineOrder.Tips = Order.Tips;
				OnlineOrder.Cdp = Order.Cdp;
				// The stored total excludes tips and Cdp. For example, Total 50, Tips 5 and Cdp 2
				// give 43.
				OnlineOrder.Total = Order.Total - Order.Tips - Order.Cdp;
				OnlineOrder.OrderDiscount = Order.Order.Discount;

				OnlineOrder.Notes = Order.Order.Notes;
				OnlineOrder.Status = Order.Order.IsPaid;
				OnlineOrder.TicketNum = Order.Order.OrderNumber;
				OnlineOrder.Zone = Order.OrderParams.Zone;
				OnlineOrder.Seats = Order.OrderParams.Seat;
				OnlineOrder.TableId = (uint?)Order.OrderParams.Table;
				OnlineOrder.IsDaldetroSyncronized = 1;
				if (OnlineOrder.TableId != null)
				{
					ZoneTables Table = DB.Select<ralnoTia.Entity.Tables.ZoneTables>().Where(t => t.Id == OnlineOrder.TableId).ToOne();
					if (Table != null)
						OnlineOrder.TableTag = Table.Name;
				}

				OnlineOrder.StationId = uint.Parse(daldeTroOrderSettingCache.StationId);
				OnlineOrder.OperatorId = uint.Parse(daldeTroOrderSettingCache.OperatorId);

				// A table id of 0 is treated like no table and never merges.
				if (OnlineOrder.TableId != null && OnlineOrder.TableId != 0)
				{
					var lastOrder = DB.Select<ralnoTia.Entity.Order.OrderLists>()
						.Where(o => o.TableId == OnlineOrder.TableId)
						.Where(o => o.Status == 0) // 只查找未结账的订单
						.OrderByDescending(o => o.Id) // 按ID降序排序
						.First();
					if (lastOrder != null)
					{
						// Reusing the open order's Id makes InsertOrUpdate below update that row
						// rather than add one, with the amounts summed into a single bill.
						OnlineOrder.Id = lastOrder.Id;
						OnlineOrder.Subtotal = lastOrder.Subtotal + Order.Subtotal;
						OnlineOrder.ServiceFee = lastOrder.ServiceFee + (Order.CustomFees?.Total ?? 0);
						OnlineOrder.DeliveryFee = lastOrder.DeliveryFee + Order.DeliveryFees;
						OnlineOrder.Tax = lastOrder.Tax + Order.Tax;
						OnlineOrder.Tips = lastOrder.Tips + Order.Tips;
						OnlineOrder.Cdp = lastOrder.Cdp + Order.Cdp;
						OnlineOrder.Total = lastOrder.Total + Order.Total - Order.Tips - Order.Cdp;
						OnlineOrder.OrderDiscount = lastOrder.OrderDiscount + Order.Order.Discount;
					}
				}
				OnlineOrder.Station = SettingListCache.SettingStationLists.FirstOrDefault(s => s.Id == OnlineOrder.StationId)?.Name;
				OnlineOrder.ServerTag = OperatorCache.Operator.FirstOrDefault(s => s.Id == OnlineOrder.OperatorId)?.Name;
				OnlineOrder.PaymentStatus = Order.Order.IsPaid;
				OnlineOrder.CreatedAt = Order.Order.CreatedAt;
				// The returned entity supplies the Id that the payment, item and option rows are
				// linked to.
				Entity.Order.OrderLists order = DB.GetGuidRepository<Entity.Order.OrderLists>().InsertOrUpdate(OnlineOrder);
				Logger.Exception("daldeTro Created");
				if (order != null)
				{
					OrderId = order.Id;

					#region Payments
					// Only orders paid online get a payment row, recorded for this order's own
					// amounts, so a merged bill's earlier amounts are not counted as paid.
					if (Order.Order.IsPaid == 1)
					{
						var payment = new OrderPayments
						{
							Type = 1,
							OrderId = order.Id,
							TableId = 0,
							SplitId = 0,
							PaymentMethod = 6,
							ExtralType = -1,
							Tax = Order.Tax,
							Tips = Order.Tips,
							Cdp = Order.Cdp,
							DeliveryFee = Order.DeliveryFees,
							ServiceFee = Order.CustomFees?.Total ?? 0,
							Discount = Order.Order.Discount,
							Total = Order.Total - Order.Tips - Order.Cdp,
							Paid = Order.Total - Order.Tips - Order.Cdp,
							Change = 0,
							OperatorId = uint.Parse(daldeTroOrderSettingCache.OperatorId),
							Station = int.Parse(daldeTroOrderSettingCache.StationId),
							Terminal = -2
						};
						DB.GetGuidRepository<OrderPayments>().InsertOrUpdate(payment);
						Logger.Exception("Payment Created");
					}
					#endregion

					#region Items

					// Each item is saved first so that its Id can be used as ParentId on its
					// options.
					foreach (Models.JsonObject.OnlineOrder.Item item in Order.Order.Item)
					{
						decimal optionTotalPrice = 0;
						decimal additionals = 0;
						// An item may map to several printers, which are stored as a comma-joined
						// list of printer ids.
						List<MenuItemToPrinters> myItem = MenuListCache.MenuItemToPrinters.FindAll(i => i.ItemId == item.RefId);

						var items = new OrderItems();
						items.OrderId = order.Id;
						items.ItemId = item.RefId ?? 0;
						items.ItemName = item.ItemName;
						items.ItemType = item.ItemType;
						items.Price = item.Price;
						items.RegularPrice = item.Price;
						items.Quantity = item.Quantity;
						items.Tax = item.Tax;
						items.Total = item.Total;
						items.Notes = item.Notes;
						items.TaxRate = item.TaxRates;

						if (myItem.Count > 0)
							items.Printer = string.Join(",", myItem.Select(p => p.PrinterId).ToArray());
						var retItem = DB.GetGuidRepository<OrderItems>().InsertOrUpdate(items);

						foreach (Option option in item.Options)
						{
							// "0" is kept when the option type is neither 1 nor 2 or when no
							// mapping is found.
							string printers = "0";
							if (option.ItemType == 1)
							{
								// Option type 1 is looked up in the menu item printer map and type
								// 2 in the modifier printer map; these lists are joined with ", ".
								var myOptionItem = MenuListCache.MenuItemToPrinters.FindAll(i => i.ItemId == option.RefId);
								if (myOptionItem.Count > 0)
									printers = string.Join(", ", myOptionItem.Select(p => p.PrinterId).ToArray());
							}
							if (option.ItemType == 2)
							{
								var myOptionItem = MenuListCache.ModifyItemToPrinters.FindAll(i => i.ItemId == option.RefId);
								if (myOptionItem.Count > 0)
									printers = string.Join(", ", myOptionItem.Select(p => p.PrinterId).ToArray());
							}
							var Additional = new OrderItemAdditionals();
							Additional.ParentId = retItem.Id;
							Additional.OrderId = order.Id;
							Additional.ItemId = option.RefId ?? 0;
							Additional.ItemName = option.ItemName;
							Additional.Quantity = option.Quantity;
							Additional.Price = option.Price;
							Additional.Total = option.Quantity * option.Price;
							Additional.ItemType = GetLocalItemProperty(option.ItemType);
							Additional.Printer = printers;
							Additional.ExtraId = 1;
							Additional.Status = 1;
							Additional.ItemProperty = GetLocalItemProperty(option.ItemType);
							// Type 4 comes from remote option type 3; its price is added to the
							// parent item's unit price and its ExtraId is cleared.
							if (Additional.ItemType == 4)
							{
								Additional.ExtraId = 0;
								items.Price += Additional.Price;
								items.RegularPrice += Additional.Price;
							}
							optionTotalPrice += option.Price;
							additionals += option.Quantity * option.Price;
							var retOption = DB.GetGuidRepository<OrderItemAdditionals>().InsertOrUpdate(Additional);
						}
						// The parent item is saved again only when the options add a positive
						// amount (quantity times price summed), which also carries any price added
						// from type 3 options.
						if (additionals > 0)
							retItem = DB.GetGuidRepository<OrderItems>().InsertOrUpdate(items);
						Logger.Exception("Item Created");
					}
					#endregion
				}
			});

			// Runs after the transaction so the printing task reads committed rows.
			AutoPrintOrder(OrderId);
		}

		/// <summary>
		/// Maps the remote option type to the local one: 1 to 3, 2 to 6, 3 to 4, and any other
		/// value to 0.
		/// </summary>
		public sbyte GetLocalItemProperty(sbyte itemType)
		{
			switch (itemType)
			{
				case 1: return 3;
				case 2: return 6;
				case 3: return 4;
				default: return 0;
			}
		}
		private void AutoPrintOrder(uint orderId)
		{
			// An id of 0 means no order was saved, so nothing is printed.
			if (orderId == 0)
				return;

			// The task is started and not awaited, so CreateOrder returns before printing ends and
			// errors in it do not reach the caller.
			Task.Run(() =>
			  {
				  uint? stationID = uint.Parse(daldeTroOrderSettingCache.StationId);
				  uint OperatorId = uint.Parse(daldeTroOrderSettingCache.OperatorId);
				  bool Mark = false;
				  bool Pack = false;
				  bool printFailed = false;
				  OrderListModel order = new OrderListModel();

				  OrderLists myOrder = DB.Select<OrderLists>().Where(ul => ul.Id == orderId).ToOne();
				  order.Order = myOrder;

				  // Items are ordered by Course and Sort and loaded with their additionals, so the
				  // templates get each item's options.
				  List<OrderItems> orderItems = DB.Select<OrderItems>()
					  .Where(item => item.OrderId == myOrder.Id)
					  .OrderBy(s => s.Course)
					  .OrderBy(s => s.Sort)
					  .IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id))
					  .ToList();
				  // Status 0 means not yet sent; AllItems keeps every non-negative status and
				  // leaves out the removed ones.
				  List<OrderItems> notPrintedItems = orderItems.Where(i => i.Status == 0).ToList();
				  List<OrderItems> AllItems = orderItems.Where(i => i.Status >= 0).ToList();
				  order.Items = orderItems;
				  List<OrderItems> printItems = new List<OrderItems>();
				  foreach (OrderItems item in AllItems)
				  {
					  printItems.Add(item);
				  }
				  // An order with no items prints nothing, and its send status is left unchanged.
				  if (orderItems.Count == 0)
					  return;

				  SettingStationLists station = null;
				  if (stationID == null)
					  return;
				  station = DB.Select<SettingStationLists>().Where(s => s.Id == stationID).ToOne();
				  if (station == null)
					  return;
				  order.Station = station;

				  // Candidate printer names are all serial port names plus the local and connected
				  // print queue names.
				  var localServer = new LocalPrintServer();
				  var printQueues = localServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
				  List<string> AllPinters = new List<string>();
				  string[] portNames = System.IO.Ports.SerialPort.GetPortNames();
				  foreach (string printerName in portNames)
				  {
					  AllPinters.Add(printerName);
				  }
				  foreach (PrintQueue pr in printQueues)
				  {
					  AllPinters.Add(pr.Name);
				  }

				  try
				  {
					  List<SettingPrinterLists> kitchenPrinters = SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 2);
					  if (kitchenPrinters != null)
					  {
						  foreach (string printerName in AllPinters)
						  {
							  foreach (SettingPrinterLists myPrinter in kitchenPrinters)
							  {
								  // A configured printer is used only if one of these names
								  // matches it case-insensitively after trimming.
								  if (printerName.ToLower() == myPrinter.PrinterName.ToLower().Trim())
								  {
									  // Kitchen printers of type 2 receive only unsent items, so
									  // items added to a merged bill are not printed twice.
									  order.Items = notPrintedItems;
									  if (order.Items.Count() == 0)
									  {
										  continue;
									  }

									  new KitchenTemplate(order, myPrinter, false);
								  }
							  }

						  }
					  }
					  List<SettingPrinterLists> packingPrinters = SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 4);
					  if (packingPrinters != null)
					  {
						  Pack = true;
						  // With packerItemIncrement at status 0 the packing slip lists all items,
						  // otherwise only the unsent ones; if the option is missing, order.Items
						  // keeps whatever list it already holds.
						  SettingConfigOptions increment = SettingListCache.SettingConfigOptions.Find(t => t.Title.ToLower() == "packerItemIncrement".ToLower());
						  if (increment != null)
						  {
							  if (increment.Status == 0)
							  {
								  order.Items = printItems;
							  }
							  else
							  {
								  order.Items = notPrintedItems;
							  }
						  }
						  foreach (string printerName in AllPinters)
						  {
							  foreach (SettingPrinterLists myPrinter in packingPrinters)
							  {
								  string pack = myPrinter.Package;
								  List<string> orderTypes = null;
								  // Package is a comma list of order types, and a printer without
								  // one is skipped.
								  if (pack != null && !string.IsNullOrEmpty(pack))
								  {
									  orderTypes = myPrinter.Package.Split(',').ToList();
								  }
								  if (orderTypes == null)
									  continue;
								  if (orderTypes != null && !orderTypes.Contains(order.Order.OrderType.ToString()))
								  {
									  continue;
								  }
								  if (printerName.ToLower() == myPrinter.PrinterName.ToLower().Trim())
								  {
									  if (order.Items.Count() == 0)
									  {
										  continue;
									  }
									  // In full-list mode an order already flagged as packed is
									  // not printed again.
									  if (increment != null && increment.Status == 0 && myOrder.Packer == 1)
										  continue;
									  new PackageTemplate(order, myPrinter);
								  }
							  }

						  }
					  }
					  // The order is flagged as packed so that later runs in full-list mode skip
					  // it.
					  if (Pack || Mark)
					  {
						  var myorder = DB.Update<OrderLists>().Where(o => o.Id == order.Order.Id);
						  if (Pack)
							  myorder = myorder.Set(o => o.Packer, 1);
						  if (Mark)
							  myorder = myorder.Set(o => o.Checklist, 1);
						  myorder.ExecuteAffrows();
					  }

				  }
				  catch (Exception ex)
				  {
					  Logger.Exception(ex.Message);
					  printFailed = true;
				  }
				  // Items are marked as sent only after printing finished without an error.
				  var up = DB.Update<OrderItems>().Set(o => o.Status == 1);
				  up.Where(o => o.OrderId == myOrder.Id);
				  up.Where(item => item.Status == 0);
				  if (!printFailed)
					  up.ExecuteAffrows();

				  // Removed items (status -1) are ignored when working out the order's send state.
				  var items = DB.Select<OrderItems>().Where(item => item.OrderId == myOrder.Id).Where(item => item.Status != -1).ToList();
				  // SendStatus 3 is partly sent, 0 is nothing sent and 1 is all sent.
				  if (items.Any(i => i.Status == 0))
				  {
					  if (items.Any(i => i.Status == 1))
					  {
						  DB.Update<OrderLists>().Set(o => o.SendStatus, 3).Where(o => o.Id == myOrder.Id).ExecuteAffrows();
					  }
					  else
					  {
						  DB.Update<OrderLists>().Set(o => o.SendStatus, 0).Where(o => o.Id == myOrder.Id).ExecuteAffrows();
					  }
				  }
				  else
				  {
					  DB.Update<OrderLists>().Set(o => o.SendStatus, 1).Where(o => o.Id == myOrder.Id).ExecuteAffrows();
				  }
				  // The client is told about the order, its table and the configured operator
				  // after the statuses are saved.
				  Notification.NotifyClient(order.Order.Id, order.Order.TableId, OperatorId, 1);

			  });
		}
	}
}
