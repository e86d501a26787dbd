/*
 * Pulls pending online orders from a remote HTTP endpoint and copies each one into the local
 * database as an order with its items, add-ons, optional payment and schedule rows. It then sends
 * a DELETE for that order to the same endpoint and starts printing and dispatch. RunAsync is the
 * entry point. A static SemaphoreSlim with a count of one lets only one run proceed at a time
 * across all instances, and a static last-release timestamp drives a health check that can start a
 * background recovery task. For each order, RunAsync sets the instance field scheduleTime and then
 * calls CreateOrder, which reads it, so orders are handled one after another. CreateOrder records
 * the inserted id in OrderId and hands it to AutoPrintOrder. AutoPrintOrder runs on the thread
 * pool: it routes items to receipt, kitchen, KDS, label, checklist and packager printers and to
 * order displays, then updates item and order send statuses.
 */
using Cuture.Http;
using CallerID;
using FreeSql.DataAnnotations;
using ralnoTia.Entity.Menus;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Models.JsonObject.OnlineOrder;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Printing;
using System.Threading;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.User;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;
using Logger = uServe.Utils.Logger;

namespace ralnoTia.Service
{
    public class SyncOrderService : IDisposable
    {
        private bool _disposed = false;
        /// <summary>
        /// The endpoint, token and store id are copied from OnlineOrderSettingCache when the
        /// instance is constructed, so a later change to that cache is only seen by instances
        /// created afterwards.
        /// </summary>
        private string url = OnlineOrderSettingCache.API;
        private string token = OnlineOrderSettingCache.Token;
        private string storeId = OnlineOrderSettingCache.StoreId;
        /// <summary>
        /// Minutes subtracted from a scheduled time to get when items go to the kitchen. RunAsync
        /// parses it from option.Value on each run; int.TryParse leaves 0 when the value is not an
        /// integer, and the field keeps 0 when option is null.
        /// </summary>
        private int sendToKitchDelayMin = 0;
        /// <summary>
        /// Set by CreateOrder to the id of the inserted OrderLists row and read after the
        /// transaction for the client notification and AutoPrintOrder; it keeps its previous value
        /// if an insert returns null.
        /// </summary>
        private uint OrderId { get; set; }
        /// <summary>
        /// Parsed schedule time of the order currently being processed. RunAsync resets it to null
        /// for every order before CreateOrder reads it, so a value never carries over from the
        /// previous order.
        /// </summary>
        private DateTime? scheduleTime = null;
        /// <summary>
        /// Last config option whose title matches "SendToKitchenDelay" regardless of case, resolved
        /// once per instance. Its Value holds the delay in minutes, and Status == 1 switches on
        /// scheduled sending in CreateOrder; when no option matches, no order is treated as
        /// scheduled.
        /// </summary>
        private SettingConfigOptions option = SettingListCache.SettingConfigOptions.FindLast(o => o.Title.ToLower() == "SendToKitchenDelay".ToLower());

        // 静态信号量防止重复执行
        private static readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Shared by all instances and written only under healthCheckLock. It starts at type
        /// initialization time, so the first health check measures from then, not from a real
        /// release.
        /// </summary>
        private static DateTime lastSuccessfulRelease = DateTime.Now;
        private static readonly object healthCheckLock = new object();
        /// <summary>
        /// Volatile so that the unlocked fast-path read in PerformSemaphoreHealthCheck sees writes
        /// made under the lock by the recovery task. It is set true only when a recovery is
        /// started, and every exit path of EmergencySemaphoreRecovery clears it.
        /// </summary>
        private static volatile bool isHealthCheckRunning = false;

        /// <summary>
        /// One polling cycle: health check, try to take the semaphore for up to 10 seconds, POST to
        /// the endpoint, parse the orders and create each one locally. Any exception is categorized
        /// and logged instead of being rethrown, and the finally block releases the semaphore only
        /// if this run acquired it.
        /// </summary>
        public async Task RunAsync()
        {
            // Eight hex characters taken from a GUID in "N" format. Every log line of this run
            // carries them, so interleaved runs can be told apart in the log.
            var executionId = Guid.NewGuid().ToString("N").Substring(0, 8);
            var semaphoreAcquired = false;
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();

            Logger.Info($"[{executionId}] uOrder 程序启动");

            // CRITICAL: Perform bulletproof semaphore health check
            await PerformSemaphoreHealthCheck(executionId);

            try
            {
                // 非阻塞方式获取信号量，避免长时间等待导致阻塞
                semaphoreAcquired = await semaphore.WaitAsync(TimeSpan.FromSeconds(10)); // 10秒超时获取信号量

                // False means another run still held the semaphore after 10 seconds. This run is
                // then skipped without contacting the endpoint, and the finally block does not
                // release a semaphore it never took.
                if (semaphoreAcquired)
                {
                    Logger.Info($"[{executionId}] uOrder 获取执行权限，开始处理");
                    Logger.Info($"[{executionId}] API URL: {url}");
                    Logger.Info($"[{executionId}] Store ID: {storeId}");
                    Logger.Info($"[{executionId}] Token: {(string.IsNullOrEmpty(token) ? "(empty)" : "(set)")}");

                    // Log request headers
                    Logger.Info($"[{executionId}] Request Headers: storeId={storeId}, isAutoClearOrder=1");

                    // Every poll is a POST carrying the storeId, isAutoClearOrder=1 and token
                    // headers. The DELETE sent later by CreateOrder carries only storeId and
                    // token.
                    var request = url.CreateHttpRequest();
                    request.Method = HttpMethod.Post;
                    request.Headers.Add("storeId", storeId);
                    request.Headers.Add("isAutoClearOrder", "1");
                    request.Headers.Add("token", token);

                    Logger.Info($"[{executionId}] HTTP request with 30-second timeout protection");

                    // Add timeout protection for HTTP request (30 seconds)
                    var httpTask = request.TryGetAsStringAsync();
                    // Races the HTTP call against a 30-second delay. On timeout a TimeoutException
                    // goes to the outer catch, and the HTTP task itself is left running and is
                    // never awaited.
                    var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));

                    var completedTask = await Task.WhenAny(httpTask, timeoutTask);

                    if (completedTask == timeoutTask)
                    {
                        Logger.Exception($"[{executionId}] HTTP request timed out after 30 seconds");
                        throw new TimeoutException("HTTP request timed out after 30 seconds");
                    }

                    // The HTTP task has already finished at this point, so this await returns at
                    // once; if that task faulted, its exception is rethrown here and lands in the
                    // outer catch.
                    var response = await httpTask;

                    // The delay is parsed only after a response arrives, so it always reflects the
                    // option held by this instance before any order is created.
                    if (option != null) { int.TryParse(option.Value, out sendToKitchDelayMin); }

                    Logger.Info($"[{executionId}] uOrder Start Working");
                    Logger.Info($"[{executionId}] HTTP Response Status: {response.ResponseMessage?.StatusCode}");
                    Logger.Info($"[{executionId}] Response Data Length: {response.Data?.Length ?? 0} characters");

                    // Log raw response data for debugging data mapping issues
                    if (!string.IsNullOrEmpty(response.Data))
                    {
                        Logger.Info($"[{executionId}] === RAW FETCHED ORDER DATA ===");
                        Logger.Info($"[{executionId}] Raw JSON Response: {response.Data}");
                        Logger.Info($"[{executionId}] === END RAW DATA ===");
                    }
                    else
                    {
                        Logger.Info($"[{executionId}] Response Data is null or empty");
                    }

                    // Only a 200 OK response with a non-null body is parsed. Every other status,
                    // and a null body, falls to the else branch, which only logs.
                    if (response.Data != null && response.ResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        Logger.Info($"[{executionId}] Start uOrder Parse Orders");

                        try
                        {
                            // The error handler marks every serialization error as handled, so
                            // malformed members are skipped instead of throwing. The result can be
                            // partly filled, or null when nothing could be read, which is why the
                            // null check follows.
                            var MyOrder = JsonConvert.DeserializeObject<Orders>(response.Data, new JsonSerializerSettings() { Error = (se, ev) => { ev.ErrorContext.Handled = true; } });
                            Logger.Info($"[{executionId}] JSON Deserialization completed");

                            if (MyOrder != null)
                            {
                                // Orders are processed only when Success is true and at least one
                                // value is present. A successful response with an empty list goes
                                // to the "No orders" log line.
                                if (MyOrder.Data?.Values != null && MyOrder.Data.Values.Count > 0 && MyOrder.Success)
                                {
                                    Logger.Info($"[{executionId}] Processing {MyOrder.Data.Values.Count} orders");

                                    // Log each order in the response
                                    var orderCount = 1;
                                    // Orders run strictly in sequence because each one writes
                                    // scheduleTime and then calls CreateOrder synchronously. A
                                    // failure in one order is logged by the inner catch, and the
                                    // loop moves on to the next.
                                    foreach (var order in MyOrder.Data.Values)
                                    {
                                        Logger.Info($"[{executionId}] === Processing Order #{orderCount} ===");
                                        Logger.Info($"[{executionId}] Order ID: {order.OrderId}");
                                        Logger.Info($"[{executionId}] Order Number: {order.Order?.OrderNumber}");
                                        Logger.Info($"[{executionId}] Order Type: {order.Order?.OrderType}");
                                        Logger.Info($"[{executionId}] Order Status (IsPaid): {order.Order?.IsPaid}");
                                        Logger.Info($"[{executionId}] Customer Phone: {order.Order?.Phone}");
                                        Logger.Info($"[{executionId}] Ticket Number: {order.Order?.TicketNumber}");
                                        Logger.Info($"[{executionId}] Created At: {order.Order?.CreatedAt}");
                                        Logger.Info($"[{executionId}] Schedule Time: {order.OrderParams?.ScheduleTime ?? "ASAP"}");
                                        Logger.Info($"[{executionId}] Customer Name: {order.OrderParams?.Name ?? "N/A"}");
                                        Logger.Info($"[{executionId}] Delivery Address: {(string.IsNullOrEmpty(order.Order?.DeliveryAddress) ? "N/A" : "Provided")}");
                                        Logger.Info($"[{executionId}] Subtotal: ${order.Subtotal:F2}");
                                        Logger.Info($"[{executionId}] Tax: ${order.Tax:F2}");
                                        Logger.Info($"[{executionId}] Tips: ${order.Tips:F2}");
                                        Logger.Info($"[{executionId}] Delivery Fee: ${order.DeliveryFees:F2}");
                                        Logger.Info($"[{executionId}] Service Fee: ${order.CustomFees?.Total:F2}");
                                        Logger.Info($"[{executionId}] CDP: ${order.Cdp:F2}");
                                        Logger.Info($"[{executionId}] Total: ${order.Total:F2}");
                                        Logger.Info($"[{executionId}] Order Discount: ${order.Order?.Discount:F2}");

                                        // Log items if available
                                        if (order.Order?.Item != null)
                                        {
                                            Logger.Info($"[{executionId}] Items Count: {order.Order.Item.Count}");
                                            for (int i = 0; i < order.Order.Item.Count; i++)
                                            {
                                                var item = order.Order.Item[i];
                                                Logger.Info($"[{executionId}] Item {i + 1}: {item.ItemName} (RefId: {item.RefId}, Qty: {item.Quantity}, Price: ${item.Price:F2})");

                                                // Log item options/modifications
                                                if (item.Options != null && item.Options.Count > 0)
                                                {
                                                    Logger.Info($"[{executionId}] Item {i + 1} has {item.Options.Count} options/modifications");
                                                    foreach (var option in item.Options)
                                                    {
                                                        Logger.Info($"[{executionId}] Option: {option.ItemName} (Type: {option.ItemType}, Qty: {option.Quantity}, Price: ${option.Price:F2})");
                                                    }
                                                }
                                            }
                                        }

                                        // Parse schedule time if available (for scheduled orders)
                                        scheduleTime = null;
                                        // A null OrderParams is treated as having no schedule time.
                                        if (!string.IsNullOrEmpty(order.OrderParams?.ScheduleTime))
                                        {
                                            // DateTime.TryParse uses the current culture. If
                                            // parsing fails, scheduleTime stays null and
                                            // CreateOrder treats the order as unscheduled, but its
                                            // Estimate still becomes "RSVD#…", because that test
                                            // looks only at whether the raw string is empty.
                                            if (DateTime.TryParse(order.OrderParams.ScheduleTime, out var sTime))
                                            {
                                                scheduleTime = sTime;
                                                Logger.Info($"[{executionId}] Parsed Schedule Time: {sTime}");
                                                Logger.Info($"[{executionId}] Send to Kitchen Delay: {sendToKitchDelayMin} minutes");
                                            }
                                            else
                                            {
                                                Logger.Info($"[{executionId}] Failed to parse schedule time: {order.OrderParams.ScheduleTime}");
                                            }
                                        }

                                        Logger.Info($"[{executionId}] Starting CreateOrder for Order #{orderCount}");

                                        try
                                        {
                                            // CreateOrder reads the scheduleTime value set just
                                            // above, so the reset and parse must stay before this
                                            // call.
                                            CreateOrder(order);
                                            Logger.Info($"[{executionId}] Successfully created Order #{orderCount}");
                                        }
                                        catch (Exception createEx)
                                        {
                                            Logger.Exception($"[{executionId}] Failed to create Order #{orderCount}: {createEx.Message}");
                                        }

                                        orderCount++;
                                    }

                                    // orderCount starts at 1 and is incremented after each order,
                                    // so after three orders it holds 4, and 4 - 1 gives the count
                                    // of 3.
                                    Logger.Info($"[{executionId}] Completed processing all {orderCount - 1} orders");
                                }
                                else
                                {
                                    Logger.Info($"[{executionId}] No orders to process (Success: {MyOrder.Success}, Count: {MyOrder.Data?.Values?.Count ?? 0}) - Skipping order processing");
                                }
                            }
                            else
                            {
                                Logger.Info($"[{executionId}] Failed to deserialize order data - MyOrder is null");
                            }
                        }
                        catch (JsonException jsonEx)
                        {
                            Logger.Exception($"[{executionId}] JSON Parsing Error: {jsonEx.Message}");
                            Logger.Info($"[{executionId}] Raw Response Data (first 500 chars): {response.Data?.Substring(0, Math.Min(500, response.Data?.Length ?? 0))}");
                        }
                        catch (Exception parseEx)
                        {
                            Logger.Exception($"[{executionId}] Order Processing Error: {parseEx.Message}");
                        }
                    }
                    else
                    {
                        Logger.Info($"[{executionId}] HTTP Request failed or returned no data");
                        Logger.Info($"[{executionId}] Status Code: {response.ResponseMessage?.StatusCode}");
                        Logger.Info($"[{executionId}] Response Message: {response.ResponseMessage?.ReasonPhrase}");
                        if (!string.IsNullOrEmpty(response.Data))
                        {
                            Logger.Info($"[{executionId}] Error Response Data: {response.Data}");
                        }
                    }

                    stopwatch.Stop();
                    Logger.Info($"[{executionId}] uOrder 执行成功，耗时: {stopwatch.ElapsedMilliseconds}ms");
                }
                else
                {
                    stopwatch.Stop();
                    Logger.Info($"[{executionId}] uOrder 执行权限被占用，跳过本次调度 (上次任务可能仍在执行)");
                }
            }
            catch (Exception ex)
            {
                stopwatch.Stop();

                // Enhanced error categorization for better debugging
                var errorType = "UNKNOWN";
                // The checks are tried in order, and the first one also matches any message
                // containing lower-case "network" or "timeout". The TimeoutException thrown above
                // says "timed out" and is not a TaskCanceledException, so it is logged as UNKNOWN.
                if (ex is System.Net.Http.HttpRequestException || ex.Message.Contains("network") || ex.Message.Contains("timeout"))
                    errorType = "NETWORK";
                else if (ex is TaskCanceledException)
                    errorType = "TIMEOUT";
                else if (ex is System.Net.Sockets.SocketException)
                    errorType = "SOCKET";

                Logger.Exception($"[{executionId}] Online Order执行出错 [{errorType}] (耗时: {stopwatch.ElapsedMilliseconds}ms): {ex.Message}");

                // 网络相关错误可能会导致信号量泄漏，记录详细信息用于分析
                if (errorType == "NETWORK" || errorType == "SOCKET" || errorType == "TIMEOUT")
                {
                    Logger.Info($"[{executionId}] 网络连接问题检测到，信号量将在finally块中正常释放");
                }
            }
            finally
            {
                // The timestamp is updated after SafeReleaseSemaphore returns, whether or not any
                // release attempt succeeded, because that method reports no result.
                if (semaphoreAcquired)
                {
                    SafeReleaseSemaphore(executionId);
                    lock (healthCheckLock)
                    {
                        lastSuccessfulRelease = DateTime.Now;
                    }
                }
            }
        }

        /// <summary>
        /// BULLETPROOF semaphore health check - runs at the start of every execution
        /// </summary>
        private static Task PerformSemaphoreHealthCheck(string executionId)
        {
            // Double-checked flag: the volatile read lets most calls return without locking, and
            // the second check inside the lock makes sure only one caller can start a recovery.
            if (isHealthCheckRunning)
                return Task.CompletedTask;

            lock (healthCheckLock)
            {
                if (isHealthCheckRunning)
                    return Task.CompletedTask;

                var timeSinceLastRelease = DateTime.Now - lastSuccessfulRelease;
                // Only runs that acquired the semaphore move the timestamp forward. So a gap of
                // over 10 minutes without such a run also triggers the check: with the last
                // release 12.5 minutes ago, a recovery starts even if nothing is stuck. The
                // recovery then finds the semaphore free and resets the timestamp.
                if (timeSinceLastRelease.TotalMinutes > 10) // 10 minutes max expected execution time
                {
                    // The flag is set inside the lock before the task starts, so a concurrent
                    // caller that reaches the lock next sees it and does not start a second
                    // recovery.
                    isHealthCheckRunning = true;
                    Logger.Info($"[{executionId}] HEALTH CHECK: 检测到可能的信号量卡死 (上次释放: {timeSinceLastRelease.TotalMinutes:F1} 分钟前)");

                    // Fire and forget - don't block the main execution
                    _ = Task.Run(() => EmergencySemaphoreRecovery(executionId));
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// EMERGENCY semaphore recovery - triggered when deadlock is suspected
        /// </summary>
        private static async Task EmergencySemaphoreRecovery(string executionId)
        {
            // Runs on the thread pool, started by the health check. Its outcomes are: the
            // semaphore is free now, it becomes free after 30 seconds, or it is still held. In the
            // first two cases the timestamp is refreshed; in every case, including an exception,
            // isHealthCheckRunning is cleared so a later check can run again.
            try
            {
                Logger.Info($"[{executionId}] EMERGENCY: 开始紧急信号量恢复程序");

                // Check whether the semaphore is free
                var canAcquire = await semaphore.WaitAsync(TimeSpan.FromMilliseconds(100));
                // Taking the semaphore for 100 ms shows it was free, and releasing it right away
                // restores the count to one. A RunAsync that arrives during that window waits,
                // because it allows itself up to 10 seconds.
                if (canAcquire)
                {
                    semaphore.Release();
                    Logger.Info($"[{executionId}] EMERGENCY: 信号量检查正常，无需恢复");
                    lock (healthCheckLock)
                    {
                        lastSuccessfulRelease = DateTime.Now;
                        isHealthCheckRunning = false;
                    }
                    return;
                }

                // Confirmed deadlock - begin recovery procedures
                Logger.Exception($"[{executionId}] CRITICAL: 信号量确认卡死，尝试系统级恢复");

                // Log the deadlock to Windows Event Log if possible
                try
                {
                    // Writing with the "ralnoTia" source can throw, for example when the source is
                    // not registered and cannot be created; the empty catch keeps that from ending
                    // the recovery.
                    System.Diagnostics.EventLog.WriteEntry("ralnoTia",
                        $"CRITICAL: Semaphore deadlock detected. Execution ID: {executionId}. " +
                        $"Time since last release: {(DateTime.Now - lastSuccessfulRelease).TotalMinutes:F1} minutes. " +
                        "Consider restarting the service if this persists.",
                        System.Diagnostics.EventLogEntryType.Error);
                }
                catch { } // Don't fail if event log isn't available

                // Wait a bit more and try again (maybe the HTTP call will timeout eventually)
                await Task.Delay(TimeSpan.FromSeconds(30));

                // Final attempt
                var finalCheck = await semaphore.WaitAsync(TimeSpan.FromMilliseconds(100));
                // Same free-or-held probe as the first one, repeated after the 30-second wait in
                // case the holder has since released.
                if (finalCheck)
                {
                    semaphore.Release();
                    Logger.Info($"[{executionId}] RECOVERY: 信号量自动恢复成功");
                    lock (healthCheckLock)
                    {
                        lastSuccessfulRelease = DateTime.Now;
                        isHealthCheckRunning = false;
                    }
                }
                else
                {
                    // When both probes fail, the timestamp is left unchanged, so the next
                    // RunAsync, once the flag is cleared below, starts another recovery.
                    Logger.Exception($"[{executionId}] CRITICAL: 信号量恢复失败 - 建议重启服务");

                    // Create a flag file to indicate restart is needed
                    try
                    {
                        // The flag file goes in the application base directory. WriteAllText
                        // replaces any earlier file of the same name, and a write failure is
                        // ignored.
                        var flagFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "semaphore_deadlock.flag");
                        System.IO.File.WriteAllText(flagFile,
                            $"Semaphore deadlock detected at {DateTime.Now:yyyy-MM-dd HH:mm:ss}. Execution ID: {executionId}");
                    }
                    catch { }

                    lock (healthCheckLock)
                    {
                        isHealthCheckRunning = false;
                    }
                }
            }
            catch (Exception recoveryEx)
            {
                // Any unexpected error clears the flag, so the health check is not blocked for
                // good.
                Logger.Exception($"[{executionId}] EMERGENCY RECOVERY ERROR: {recoveryEx.Message}");
                lock (healthCheckLock)
                {
                    isHealthCheckRunning = false;
                }
            }
        }

        /// <summary>
        /// Builds all local rows for one remote order inside one database transaction. After the
        /// transaction it sends the remote DELETE, notifies clients and starts printing. An
        /// exception that leaves the transaction also leaves this method before those later steps,
        /// and RunAsync logs it for this order only.
        /// </summary>
        private void CreateOrder(Value Order)
        {
            // Prefix for the local ticket number: with no "symbol_uorder" app setting and a remote
            // TicketNumber of 12, TicketNum becomes "uOrder12".
            var symbol = System.Configuration.ConfigurationManager.AppSettings["symbol_uorder"] ?? "uOrder";

            // Everything in this lambda shares one transaction, so the counter reset, the order,
            // payment, schedule, item and add-on rows and the stock changes are committed
            // together.
            MySqlORM.DB.Transaction(() =>
            {
                // Uses the first SettingTickets row. When the current time is past its ResetTime,
                // ResetTime is moved forward and CurrentNumber is set to InitNumber - 1, using
                // FreeSql's equality-expression form of Set.
                var ticket = MySqlORM.DB.Select<SettingTickets>().ToOne();
                if (DateTime.Compare(DateTime.Now, ticket.ResetTime) > 0) //如果当前时间大于重置时间，则重置订单号并增加下次重置时间
                {
                    // Worked example: ResetTime is yesterday 04:00 and now is today 10:00. Elapsed
                    // is 1 day 6 hours, so Days is 1 and the new ResetTime is ResetTime + 2 days,
                    // tomorrow 04:00. Adding Days + 1 always lands after the current time.
                    TimeSpan elapsed = DateTime.Now.Subtract(ticket.ResetTime);
                    MySqlORM.DB.Update<SettingTickets>(ticket.Id)
                        .Set(t => t.ResetTime, ticket.ResetTime.AddDays(elapsed.Days + 1))
                        .Set(t => t.CurrentNumber == t.InitNumber - 1)
                        .ExecuteAffrows();
                }

                // Set OrderType based on Service mode
                short OrderType = 0;
                // Any remote type other than 1 or 2 is stored the same way as pickup.
                switch (Order.Order.OrderType)
                {
                    case 1: //Pickup
                        OrderType = 9;  // OnlineOrderEat
                        break;
                    case 2: //Delivery
                        OrderType = 8;  // OnlineOrderTakeOut
                        break;
                    default:
                        OrderType = 9;  // Default to OnlineOrderEat
                        break;
                }

                var OnlineOrder = new OrderLists();
                // Platform is always 0 for orders created here.
                OnlineOrder.Platform = 0;
                OnlineOrder.OrderType = OrderType;
                OnlineOrder.Subtotal = Order.Subtotal;
                // An order with no custom fees gets a service fee of 0.
                OnlineOrder.ServiceFee = Order.CustomFees?.Total ?? 0;
                OnlineOrder.DeliveryFee = Order.DeliveryFees;
                OnlineOrder.Tax = Order.Tax;  // Pass tax to Order table
                OnlineOrder.Tips = Order.Tips;
                OnlineOrder.Cdp = Order.Cdp;  // Pass CDP (Customer Donation Program) to Order table

                // Set Estimate based on ScheduleTime
                if (string.IsNullOrEmpty(Order.OrderParams?.ScheduleTime))
                {
                    // Estimate depends on whether the raw ScheduleTime string is empty, not on
                    // whether it parsed. The reserved form puts ScheduleTimeTZ after the "RSVD#"
                    // prefix.
                    OnlineOrder.Estimate = "ASAP";
                }
                else
                {
                    OnlineOrder.Estimate = "RSVD#" + Order.OrderParams.ScheduleTimeTZ;
                }

                // The stored Total leaves out tips and the donation amount, which are stored in
                // their own columns. For example, a remote Total of 30.00 with Tips 4.00 and Cdp
                // 1.00 gives 25.00.
                OnlineOrder.Total = Order.Total - Order.Tips - Order.Cdp;
                OnlineOrder.OrderDiscount = Order.Order.Discount;
                if (!string.IsNullOrEmpty(Order.OrderParams?.Name))
                {
                    // Notes starts out null, and += treats null as empty. With a name, the result
                    // reads "Name, Phone:Notes"; without one it reads "Phone:Notes".
                    OnlineOrder.Notes += Order.OrderParams.Name + ", ";
                }
                OnlineOrder.Notes += Order.Order.Phone.ToString() + ":" + Order.Order.Notes;
                // Both Status and PaymentStatus take the remote IsPaid value.
                OnlineOrder.Status = Order.Order.IsPaid;  // Use IsPaid directly (0=unpaid, 1=paid)
                OnlineOrder.TicketNum = symbol + Order.Order.TicketNumber;
                // A station or operator setting that is not a number gives 0 here. The payment
                // block below and AutoPrintOrder read the same settings with uint.Parse and
                // int.Parse, which throw on such a value.
                OnlineOrder.StationId = uint.TryParse(OnlineOrderSettingCache.StationId, out uint stationId) ? stationId : 0;
                OnlineOrder.OperatorId = uint.TryParse(OnlineOrderSettingCache.OperatorId, out uint operatorId) ? operatorId : 0;
                // Display names come from the caches by the ids just resolved; when no id matches,
                // they fall back to an empty string.
                OnlineOrder.Station = SettingListCache.SettingStationLists.FirstOrDefault(s => s.Id == OnlineOrder.StationId)?.Name ?? string.Empty;
                OnlineOrder.ServerTag = OperatorCache.Operator.FirstOrDefault(o => o.Id == OnlineOrder.OperatorId)?.Name ?? string.Empty;
                OnlineOrder.PaymentStatus = Order.Order.IsPaid;  // Use IsPaid directly (0=unpaid, 1=paid)
                if (!string.IsNullOrEmpty(Order.Order.DeliveryAddress))
                {
                    var Address = new Models.JsonObject.DeliveryAddress();
                    // Expects "street,optional,city,state,zip". Extra leading parts are joined
                    // back into the street. With fewer than 5 parts, the optional part is missing
                    // and an empty one is put in at index 1, and missing trailing parts stay empty.
                    List<string> strValue = Order.Order.DeliveryAddress.Split(',').ToList();
                    while (strValue.Count > 5)
                    {
                        strValue[0] += "," + strValue[1];
                        strValue.RemoveAt(1);
                    }
                    // Worked example with four parts: "1 Main St, Town, ST, 12345" becomes ["1
                    // Main St", "", " Town", " ST", " 12345"]. The parts are not trimmed, so
                    // leading spaces stay.
                    if (strValue.Count() < 5)
                        strValue.Insert(1, "");
                    while (strValue.Count < 5)
                        strValue.Add("");
                    // The address is stored as a JSON string in CustomerAddress with Id 0. It
                    // carries its own copy of the notes, delivery fee and phone.
                    Address.Id = 0;
                    Address.Street = strValue[0];
                    Address.Optional = strValue[1];
                    Address.City = strValue[2];
                    Address.State = strValue[3];
                    Address.Zip = strValue[4];
                    Address.OrderNotes = Order.Order.Notes;
                    Address.DeliveryFee = Order.DeliveryFees;
                    Address.Phone = Order.Order.Phone.ToString();
                    OnlineOrder.CustomerAddress = JsonConvert.SerializeObject(Address);
                }
                OnlineOrder.CreatedAt = Order.Order.CreatedAt;
                // InsertOrUpdate returns the saved entity, and its Id links every row created
                // below.
                var newOrder = MySqlORM.DB.GetRepository<OrderLists>().InsertOrUpdate(OnlineOrder);
                if (newOrder != null)
                {
                    OrderId = newOrder.Id;

                    // Create OrderPayments record only if SavePayment is enabled and order is paid
                    if (ChowlyOrderSettingCache.SavePayment == "1" && Order.Order.IsPaid == 1)
                    {
                        var o = new OrderPayments();
                        o.Type = 1;  // Full Payment
                        o.OrderId = newOrder.Id;
                        o.TableId = 0u;
                        o.SplitId = 0u;
                        o.PaymentMethod = 6;  // Online order payment
                        o.ExtralType = -1;
                        o.Tax = newOrder.Tax;
                        o.Tips = newOrder.Tips;
                        o.Cdp = newOrder.Cdp;
                        o.DeliveryFee = newOrder.DeliveryFee;
                        o.ServiceFee = newOrder.ServiceFee;
                        o.Discount = newOrder.OrderDiscount;
                        o.Total = newOrder.Total;
                        o.Paid = newOrder.Total;
                        o.Change = 0;
                        o.OperatorId = uint.Parse(OnlineOrderSettingCache.OperatorId);
                        o.Station = int.Parse(OnlineOrderSettingCache.StationId);  // Station is int? in OrderPayments
                        o.Terminal = -2;
                        MySqlORM.DB.GetRepository<OrderPayments>().InsertOrUpdate(o);
                    }
                    // A schedule row is written only when the delay option exists with Status 1
                    // and the schedule time parsed. Its Status 0 pairs with the items below, which
                    // then get ScheduledSend = 1.
                    if (option != null && option.Status == 1 && scheduleTime != null) //是否支持预定
                    {
                        var orderSch = new OrderScheduled();
                        orderSch.OrderId = newOrder.Id;
                        orderSch.Status = 0;
                        MySqlORM.DB.GetGuidRepository<OrderScheduled>().InsertOrUpdate(orderSch);
                    }
                    foreach (var item in Order.Order.Item)
                    {
                        decimal totalSum = 0;
                        decimal basicSum = 0;

                        // Kitchen routing for the item comes from the menu-to-printer cache, keyed
                        // by the remote RefId. Printers 3 and 5 give Printer "3,5". With no
                        // mapping, Printer is not assigned here, and AutoPrintOrder later treats
                        // an empty Printer as "0".
                        var itemPrinters = MenuListCache.MenuItemToPrinters.FindAll(i => i.ItemId == item.RefId);

                        var OrderItem = new OrderItems();
                        OrderItem.OrderId = newOrder.Id;
                        // A missing RefId becomes 0, and an ItemId of 0 skips the stock update
                        // further down.
                        OrderItem.ItemId = item.RefId ?? 0;
                        OrderItem.ItemName = item.ItemName;
                        OrderItem.ItemType = item.ItemType;
                        OrderItem.Price = item.Price;
                        OrderItem.RegularPrice = item.Price;
                        OrderItem.Quantity = item.Quantity;
                        OrderItem.Tax = item.Tax;
                        OrderItem.Total = item.Total;
                        OrderItem.Notes = item.Notes;
                        OrderItem.TaxRate = item.TaxRates;  // Copy tax rate from API
                        if (itemPrinters.Count > 0)
                            OrderItem.Printer = String.Join(",", itemPrinters.Select(p => p.PrinterId).ToArray());

                        // Worked example: a schedule of 18:30 with a 20-minute delay gives
                        // ScheduledTime 18:10. ScheduledSend = 1 keeps the item out of
                        // AutoPrintOrder, which selects only items with ScheduledSend == 0.
                        if (option != null && option.Status == 1 && scheduleTime != null)
                        {
                            OrderItem.ScheduledSend = 1;
                            OrderItem.ScheduledTime = ((DateTime)scheduleTime).Subtract(TimeSpan.FromMinutes(sendToKitchDelayMin));
                        }
                        else
                        {
                            OrderItem.ScheduledTime = null;
                        }
                        // The returned item's Id is the ParentId of every add-on row created in
                        // the loop below.
                        var newItem = MySqlORM.DB.GetRepository<OrderItems>().InsertOrUpdate(OrderItem);
                        //计算保存

                        foreach (var option in item.Options)
                        {
                            //菜品追加
                            var receiptPrinter = "0";
                            // Add-ons of remote type 1 take printers from the menu item mapping,
                            // and type 2 from the modifier mapping. Any other type keeps Printer
                            // "0".
                            if (option.ItemType == 1)
                            {
                                var basic = MenuListCache.MenuItemToPrinters.FindAll(i => i.ItemId == option.RefId);
                                if (basic.Count > 0)
                                    receiptPrinter = String.Join(",", basic.Select(p => p.PrinterId).ToArray());
                            }
                            if (option.ItemType == 2)
                            {
                                var mods = MenuListCache.ModifyItemToPrinters.FindAll(i => i.ItemId == option.RefId);
                                if (mods.Count > 0)
                                    receiptPrinter = String.Join(",", mods.Select(p => p.PrinterId).ToArray());
                            }
                            totalSum += option.Price;
                            basicSum += (decimal)option.Quantity * option.Price;
                            var OrderItemAdditional = new OrderItemAdditionals();
                            OrderItemAdditional.ParentId = newItem.Id;
                            OrderItemAdditional.OrderId = newOrder.Id;
                            OrderItemAdditional.ItemId = option.RefId ?? 0;
                            OrderItemAdditional.ItemName = option.ItemName;
                            OrderItemAdditional.Quantity = option.Quantity;
                            OrderItemAdditional.Price = option.Price;
                            // The line total is quantity times unit price, for example 2 × 0.50 =
                            // 1.00.
                            OrderItemAdditional.Total = option.Quantity * option.Price;
                            // ItemType and ItemProperty both get the local value from
                            // GetLocalItemProperty, so unknown remote types become 0 in both.
                            OrderItemAdditional.ItemType = GetLocalItemProperty((sbyte)option.ItemType);
                            OrderItemAdditional.Printer = receiptPrinter;
                            OrderItemAdditional.ExtraId = 1;
                            OrderItemAdditional.Status = 1;
                            OrderItemAdditional.ItemProperty = GetLocalItemProperty((sbyte)option.ItemType);

                            var newAdditional = MySqlORM.DB.GetRepository<OrderItemAdditionals>().InsertOrUpdate(OrderItemAdditional);
                        }

                        //库存处理
                        if (OrderItem.ItemId != 0)
                        {
                            // Stock changes only for menu items with Inventory == 1. The new
                            // quantity is read and written inside the same transaction, so it is
                            // applied together with the order rows.
                            var menuItem = MySqlORM.DB.GetRepository<MenuItems>().Where(i => i.Id == OrderItem.ItemId).ToOne();
                            if (menuItem != null && menuItem.Inventory == 1)
                            {
                                var itemNum = menuItem.Quantity - OrderItem.Quantity;
                                //没有库存扣成负数
                                MySqlORM.DB.Update<MenuItems>()
                                   .Where(t => t.Id == OrderItem.ItemId)
                                   .Set(t => t.Quantity, itemNum)
                                   .ExecuteAffrows();
                            }
                        }
                    }
                }
            });

            // Runs after the transaction, as a fire-and-forget DELETE to "url/OrderId" using the
            // remote order id. The request task is never awaited, so neither its result nor a
            // failure is observed here.
            _ = Task.Run(() =>
            {
                var targetDeliveryId = string.Format("{0}/{1}", url, Order.OrderId);
                var request = targetDeliveryId.CreateHttpRequest();
                request.Method = HttpMethod.Delete;
                request.Headers.Add("storeId", storeId);
                request.Headers.Add("token", token);
                var response = request.TryGetAsStringAsync();
            });

            // Uses the OrderId field set during the transaction, not a value returned by it.
            Notification.NotifyClient(OrderId, (int)MqttMsgType.PrintOrder);

            // Returns at once because the printing work is queued to the thread pool, so RunAsync
            // can log success before anything has printed.
            AutoPrintOrder(OrderId, Order.Order.OrderNumber);
        }

        /// <summary>
        /// Maps remote add-on types 1, 2 and 3 to the local FormSlug values Item, Modify and
        /// Variants; every other type gives 0.
        /// </summary>
        public sbyte GetLocalItemProperty(sbyte itemType)
        {
            switch (itemType)
            {
                case 1:
                    return (sbyte)Enum.FormSlug.Types.Item;
                case 2:
                    return (sbyte)Enum.FormSlug.Types.Modify;
                case 3:
                    return (sbyte)Enum.FormSlug.Types.Variants;
                default:
                    return 0;
            }
        }


        /// <summary>
        /// Prints and dispatches an order on the thread pool. Only items with ScheduledSend = 0
        /// take part. Items with Status 0 have not been sent yet and go to the kitchen, labels, KDS
        /// and displays. At the end, unless printing failed, every Status 0 item is marked as sent,
        /// and SendStatus is set again.
        /// </summary>
        private void AutoPrintOrder(uint orderId, string orderNumber = "")
        {
            // 0 means no order id was ever recorded by this instance, so there is nothing to
            // print.
            if (orderId == 0)
                return;

            // Nothing here is awaited. An exception outside the inner try, such as from the Parse
            // calls or the first queries, ends the task, and no caller sees it.
            _ = Task.Run(() =>
            {
                // Both settings are parsed with uint.Parse, which throws on a non-numeric value
                // and so ends this task before anything prints.
                var stationId = uint.Parse(OnlineOrderSettingCache.StationId);
                var operatorId = uint.Parse(OnlineOrderSettingCache.OperatorId);
                var isPrintChecklist = false;
                var isPrintPackage = false;
                var printFailed = false;

                var order = new OrderListModel();
                var myOrder = MySqlORM.DB.Select<OrderLists>().Where(ul => ul.Id == orderId).ToOne();
                order.Order = myOrder;

                // Only items that are not held for a scheduled send are loaded, ordered by Course
                // and then Sort, each with its add-ons.
                var itemSelect = MySqlORM.DB.Select<OrderItems>();
                itemSelect.Where(item => item.OrderId == myOrder.Id);
                itemSelect.Where(item => item.ScheduledSend == 0);
                itemSelect.OrderBy(s => s.Course);
                itemSelect.OrderBy(s => s.Sort);
                itemSelect.IncludeMany(item => item.Additionals.Where(additional => additional.ParentId == item.Id));
                var allItems = itemSelect.ToList();
                // refItems are the unsent items (Status 0), the ones sent to kitchen, label, KDS
                // and displays. validItems and their copy newitems hold every item with Status >=
                // 0, already-sent ones included.
                var refItems = allItems.Where(i => i.Status == 0).ToList();
                var validItems = allItems.Where(i => i.Status >= 0).ToList();
                order.Items = allItems;
                var newitems = new List<OrderItems>();
                foreach (var validItem in validItems)
                {
                    newitems.Add(validItem);
                }

                // An order whose items are all held for a scheduled send returns here, and its
                // send statuses below are left as they are.
                if (allItems.Count == 0)
                    return;

                // The station is read from the database rather than from the cache; a missing
                // station ends the task before printing.
                var myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == stationId).ToOne();
                if (myStation == null)
                    return;
                order.Station = myStation;

                // Collect serial ports and installed print queues
                var printServer = new LocalPrintServer();
                // Printers are matched by name against serial port names and local or connected
                // print queues. A configured printer that is not found on this machine is skipped
                // without any error.
                var printQueues = printServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
                var printerNames = new List<string>();
                foreach (var port in System.IO.Ports.SerialPort.GetPortNames())
                {
                    printerNames.Add(port);
                }
                foreach (PrintQueue queue in printQueues)
                {
                    printerNames.Add(queue.Name);
                }

                try
                {
                    // The receipt printer is the station's ReceiptPrinter, and it must have Type
                    // 1. If the receiptList option has a value, only the order types it lists get
                    // a receipt. A receipt sets the order's Print flag to 1 before the template
                    // runs, and at this point order.Items still holds all items.
                    var setting = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);  // Type=1 is Receipt printer
                    if (setting != null)
                    {
                        var oos = SettingListCache.SettingConfigOptions.Find(c => c.Title.ToLower() == "receiptList".ToLower())?.Value;
                        var receiptList = oos?.Split(',');

                        foreach (var pp in printerNames)
                        {
                            if (!string.IsNullOrEmpty(oos) && receiptList != null && receiptList.Length > 0)
                            {
                                if (!receiptList.Contains(order.Order.OrderType.ToString()))
                                    continue;
                            }

                            if (pp == setting.PrinterName.Trim())
                            {
                                MySqlORM.DB.Update<OrderLists>().Set(o => o.Print, 1).Where(o => o.Id == order.Order.Id).ExecuteAffrows();
                                new PrintTemplate.ReceiptTemplate(order, setting);
                            }
                        }
                    }

                    // Kitchen printers (Type == 2)
                    var kps = SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 2);
                    if (kps != null)
                    {
                        foreach (var pp in printerNames)
                        {
                            foreach (var k in kps)
                            {
                                if (pp.ToLower() == k.PrinterName.ToLower().Trim())
                                {
                                    order.Items = refItems;
                                    if (order.Items.Count() == 0)
                                        continue;

                                    new KitchenTemplate(order, k, false);
                                }
                            }
                        }
                    }

                    try
                    {
                        //只有存在打印机配置的时候，才能通知打印，否则打印失败影响流程
                        //send to KDS
                        var kdss = SettingListCache.SettingPrinterLists.FindAll(p => p.COMType == 4);
                        var printId = kdss.Select(c => c.Id).ToList();

                        var isCreateKds = false; //用于判确认是不是第一次发送给KDS; 第一次发送给kds 时需广播通知

                        if (kdss != null && kdss.Any())
                        {
                            //Create a KDS if there is no one.
                            var myKds = MySqlORM.DB.Select<OrderKds>().Where(k => k.OrderId == (ulong)order.Order.Id).Where(k => k.Status == 1)
                                .ToOne();
                            if (myKds is null)
                            {
                                myKds = new OrderKds();
                                myKds.OrderId = (ulong)order.Order.Id;
                                myKds.TicketNum = orderNumber;
                                myKds.Priority = 0;
                                myKds.IsCallback = 0;
                                myKds.IsDeleted = 0;
                                myKds.Status = 0;
                                myKds.Packer = 0;
                                myKds.Notes = order.Order.Notes;
                                myKds.OrderType = order.Order.OrderType;
                                myKds.Table = order.Order.TableTag;
                                myKds.Estimate = order.Order.Estimate;

                                isCreateKds = true;
                            }
                            else
                            {
                                myKds.Status = 0;
                            }

                            var newKds = MySqlORM.DB.GetRepository<OrderKds>().InsertOrUpdate(myKds);

                            if (newKds != null)
                            {
                                var broadcast = new List<ulong> { newKds.Id };
                                foreach (var item in refItems)
                                {
                                    // Worked example: Printer "3,5" with KDS printers {5, 7} gives
                                    // sections {5}, so the item goes to the KDS with Status 0.
                                    // Printer "0" with no add-ons is skipped, while Printer "0"
                                    // with add-ons is kept with Status 1.
                                    if (string.IsNullOrEmpty(item.Printer)) item.Printer = "0";
                                    var printerId = item.Printer.Split(',').Select(uint.Parse).ToList();
                                    var sections = printerId.Intersect(printId);
                                    if (item.Printer is not null && !sections.Any() && !item.Additionals.Any())
                                        continue;

                                    var myKdsItem = new OrderKdsItems();

                                    myKdsItem.OrderId = newKds.OrderId;
                                    myKdsItem.KdsId = newKds.Id;
                                    myKdsItem.Course = item.Course;
                                    myKdsItem.PrinterId = item.Printer;
                                    myKdsItem.ItemName = item.ItemName;
                                    myKdsItem.ItemPrice = item.Total;
                                    myKdsItem.ItemType = item.ItemType;
                                    myKdsItem.UnitPrice = item.UnitPrice;
                                    myKdsItem.Quantity = item.Quantity;
                                    myKdsItem.Togo = item.Togo;
                                    myKdsItem.Notes = item.Notes;
                                    myKdsItem.ItemId = item.ItemId;
                                    myKdsItem.OrderItemId = item.Id;
                                    myKdsItem.Status = sections.Count() > 0 ? (sbyte)0 : (sbyte)1;

                                    var newKdsItem = MySqlORM.DB.GetRepository<OrderKdsItems>().InsertOrUpdate(myKdsItem);

                                    if (item.Additionals is null)
                                        continue;
                                    foreach (var addition in item.Additionals)
                                    {
                                        // An add-on whose Printer is "-1" never reaches the KDS.
                                        if (addition.Printer == "-1")
                                        {
                                            continue;
                                        }

                                        if (string.IsNullOrEmpty(item.Printer)) addition.Printer = "0";
                                        var printerIds = addition.Printer.Split(',').Select(uint.Parse).ToList();
                                        var printerPackerIds = printerIds.Intersect(printId);
                                        // An add-on with Printer "0" or ItemType 4 is kept
                                        // whatever its routing. Any other add-on is kept only if
                                        // one of its printer ids is a KDS printer.
                                        if (addition.Printer != "0" && addition.ItemType != 4)
                                        {
                                            if (addition.Printer is not null && !printerPackerIds.Any())
                                            {
                                                continue;
                                            }
                                        }

                                        var myKdsAdditional = new OrderKdsItemsAdditionals();
                                        myKdsAdditional.OrderId = newKds.OrderId;
                                        myKdsAdditional.ParentId = newKdsItem.Id;
                                        myKdsAdditional.KdsId = newKds.Id;
                                        myKdsAdditional.PrinterId = addition.Printer;
                                        myKdsAdditional.ItemName = addition.ItemName;
                                        myKdsAdditional.ItemPrice = addition.Total;
                                        myKdsAdditional.ItemType = addition.ItemType;
                                        myKdsAdditional.Quantity = addition.Quantity;
                                        myKdsAdditional.ItemId = addition.ItemId;
                                        myKdsAdditional.OrderItemId = addition.Id;
                                        myKdsAdditional.Tag = addition.Tag;
                                        myKdsAdditional.Status = 0;
                                        // An add-on without a printer under an item that is not
                                        // routed to the KDS starts as done (Status 1), so it does
                                        // not keep the ticket open.
                                        if (myKdsItem.Status == 1 && addition.Printer == "0")
                                            myKdsAdditional.Status = 1;
                                        var newMyKdsAdditional = MySqlORM.DB.GetRepository<OrderKdsItemsAdditionals>().InsertOrUpdate(myKdsAdditional);
                                    }
                                }

                                var newItemList = MySqlORM.DB.Select<OrderKdsItems>()
                                    .Where(k => k.KdsId == newKds.Id)
                                    .Where(k => k.Status >= 0)
                                    .ToList();

                                var newItemAddList = MySqlORM.DB.Select<OrderKdsItemsAdditionals>()
                                    .Where(k => k.KdsId == newKds.Id)
                                    .Where(k => k.Status >= 0)
                                    .ToList();
                                // When every active KDS item and add-on has Status 1, the ticket
                                // is closed with EndAt set to now. With no rows at all, both
                                // counts are 0 and equal, so the ticket is also closed. Otherwise
                                // a reused ticket is reopened as a callback with a new StartAt.
                                if (newItemList.Count() == newItemList.Where(k => k.Status == 1).Count()
                                && newItemAddList.Count() == newItemAddList.Where(k => k.Status == 1).Count())
                                {
                                    MySqlORM.DB.Update<OrderKds>()
                                        .Set(k => k.Status == 1)
                                        .Set(k => k.EndAt == DateTime.Now)
                                        .Where(o => o.Id == newKds.Id)
                                        .ExecuteAffrows();
                                }
                                else if (!isCreateKds)
                                {
                                    MySqlORM.DB.Update<OrderKds>()
                                        .Set(k => k.Status == 0)
                                        .Set(k => k.IsCallback == 1)
                                        .Set(k => k.StartAt == DateTime.Now)
                                        .Set(k => k.EndAt == null)
                                        .Where(o => o.Id == newKds.Id)
                                        .ExecuteAffrows();
                                }

                                // The broadcast carries the ticket id, and isCreateKds tells
                                // clients whether this is a new ticket.
                                Notification.NotifyClient(broadcast, (int)MqttMsgType.NewKds, isCreateKds);
                            }
                        }
                    }
                    catch { }

                    // Label printers (Type 3) get only the unsent items, matched by name in the
                    // same way as kitchen printers.
                    var labelPrinters =
                        SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 3);  // Label printers are Type == 3
                    if (labelPrinters != null)
                    {
                        foreach (var pp in printerNames)
                        {
                            foreach (var k in labelPrinters)
                            {
                                if (pp.ToLower() == k.PrinterName.ToLower().Trim())
                                {
                                    order.Items = refItems;
                                    if (order.Items.Count() == 0)
                                        continue;
                                    new LabelTemplate(order, k);
                                }
                            }
                        }
                    }

                    // The checklist option's Value lists the order type codes that get a
                    // checklist. The checklist printer is the station's ChecklistPrinter, falling
                    // back to its ReceiptPrinter, and either one must have Type 1.
                    var chacklistOption = SettingListCache.SettingConfigOptions.Find(c => c.Title.ToLower() == "checklist".ToLower());
                    string list = null;
                    string[] arrItem = null;

                    if (chacklistOption != null)
                    {
                        list = chacklistOption.Value;
                        arrItem = list.Split(',');
                    }
                    var chlist = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ChecklistPrinter && p.Type == 1);  // Checklist printer
                    if (chlist == null)
                    {
                        chlist = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);  // Fallback to receipt
                    }
                    if (chlist != null)
                    {
                        // Set as soon as a checklist printer is configured, even if nothing
                        // prints, so the order's Checklist flag is set to 1 at the end.
                        isPrintChecklist = true;
                        var incChecklist = SettingListCache.SettingConfigOptions.Find(t => t.Title.ToLower() == "checklistItemIncrement".ToLower());
                        if (incChecklist != null)
                        {
                            // Status 0 gives newitems, every item with Status >= 0; otherwise only
                            // the unsent items are used. In the Status 0 mode, an order already
                            // marked Checklist == 1 is skipped below, so that list prints only
                            // once per order.
                            bool isInc = incChecklist.Status == 0; //1--不增量打印 0--增量打印
                            if (isInc)
                            {
                                order.Items = newitems;
                            }
                            else
                            {
                                order.Items = refItems;
                            }
                        }

                        foreach (var pp in printerNames)
                        {
                            // When an order type list is configured, orders of other types, and
                            // orders with no items left, are skipped.
                            if (!string.IsNullOrEmpty(list) && arrItem != null && arrItem.Length > 0)
                            {
                                if (!arrItem.Contains(order.Order.OrderType.ToString()) || !order.Items.Any())
                                {
                                    continue;
                                }
                            }
                            if (pp.ToLower() == chlist.PrinterName.ToLower().Trim())
                            {
                                if (order.Items.Count() == 0)
                                    continue;
                                if (incChecklist is not null)
                                {
                                    var isInc = incChecklist.Status == 0;
                                    if (isInc && myOrder.Checklist == 1)
                                    {
                                        continue;
                                    }
                                }

                                new ChecklistTemplate(order, chlist); // 使用专用的Checklist模板
                            }
                        }
                    }

                    // Package printers are Type 4. FindAll returns a list even when nothing
                    // matches, so isPrintPackage becomes true whenever this point is reached, and
                    // the order's Packer flag is set to 1 at the end.
                    var packagerPrinters = SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 4);  // Type 4 is PACKAGE

                    if (packagerPrinters != null)
                    {
                        isPrintPackage = true;

                        // Same mode switch as the checklist: Status 0 uses every item with Status
                        // >= 0 and skips orders already marked Packer == 1; otherwise only unsent
                        // items are used.
                        var incPackager = SettingListCache.SettingConfigOptions.Find(t => t.Title.ToLower() == "packerItemIncrement".ToLower());
                        if (incPackager != null)
                        {
                            bool isInc = incPackager.Status == 0; //1--不增量打印 0--增量打印
                            if (isInc)
                            {
                                order.Items = newitems;
                            }
                            else
                            {
                                order.Items = refItems;
                            }
                        }

                        foreach (var pp in printerNames)
                        {
                            foreach (var k in packagerPrinters)
                            {
                                // Each package printer's Package field lists the order type codes
                                // it handles. A printer with an empty list never prints.
                                var packPMethod = k.Package;
                                List<string> packPlist = null;
                                if (packPMethod is not null && !string.IsNullOrEmpty(packPMethod))
                                {
                                    packPlist = k.Package.Split(',').ToList();
                                }

                                if (packPlist is null)
                                {
                                    continue;
                                }

                                if (packPlist is not null)
                                {
                                    if (!packPlist.Contains(order.Order.OrderType.ToString()))
                                    {
                                        continue;
                                    }
                                }

                                if (pp.ToLower() == k.PrinterName.ToLower().Trim())
                                {
                                    if (order.Items.Count() == 0)
                                        continue;

                                    if (incPackager is not null)
                                    {
                                        var isInc = incPackager.Status == 0;
                                        if (isInc && myOrder.Packer == 1)
                                        {
                                            continue;
                                        }
                                    }

                                    new PackageTemplate(order, k); // 使用专用的Packager模板
                                }
                            }
                        }
                    }

                    //Send order to customer display (OrderDisplayer field stores comma-separated displayer IDs)
                    if (!string.IsNullOrEmpty(myStation.OrderDisplayer))
                    {
                        // OrderDisplayer holds comma-separated display ids, each parsed with
                        // uint.Parse. Queue rows are created only once per order, when none exist
                        // yet, with one row per display and only while unsent items remain; a
                        // QueueList notification follows.
                        var displayIds = myStation.OrderDisplayer.Split(',').Select(uint.Parse).ToList();
                        if (displayIds.Any() && refItems.Any())
                        {
                            if (!MySqlORM.DB.Select<OrderQueuesLists>().Where(q => q.OrderId == order.Order.Id).Any())
                            {
                                foreach (var displayId in displayIds)
                                {
                                    var orderQueuesLists = new OrderQueuesLists();
                                    orderQueuesLists.OrderId = order.Order.Id;
                                    orderQueuesLists.TicketNum = order.Order.TicketNum;
                                    orderQueuesLists.DisplayerId = displayId;
                                    orderQueuesLists.Status = 0;
                                    MySqlORM.DB.GetGuidRepository<OrderQueuesLists>().InsertOrUpdate(orderQueuesLists);
                                }
                                Notification.NotifyClient(order.Order.Id, order.Order.TableId, operatorId, (int)MqttMsgType.QueueList);
                            }
                        }
                    }

                    //Check if there has any printed
                    if (isPrintPackage | isPrintChecklist)
                    {
                        var myorderReset = MySqlORM.DB.Update<OrderLists>();
                        myorderReset.Where(o => o.Id == order.Order.Id);
                        if (isPrintPackage)
                            myorderReset.Set(o => o.Packer, 1);
                        if (isPrintChecklist)
                            myorderReset.Set(o => o.Checklist, 1);
                        myorderReset.ExecuteAffrows();
                    }
                }
                catch (Exception ex)
                {
                    // Only exceptions from the main printing block land here and block the status
                    // update below; KDS errors were already swallowed.
                    Logger.Exception($"Online order auto print error for order {orderId}: {ex.Message}");
                    printFailed = true;
                }

                //所有打印执行完成，切换打印状态
                var pendingItems = MySqlORM.DB.Update<OrderItems>().Set(o => o.Status == 1);
                pendingItems.Where(o => o.OrderId == myOrder.Id);
                pendingItems.Where(item => item.Status == 0);
                if (!printFailed)
                    pendingItems.ExecuteAffrows();

                //更新菜品发送状态
                var last = MySqlORM.DB.Select<OrderItems>().Where(o => o.OrderId == myOrder.Id).Where(o => o.Status != -1).ToList();
                if (last.Any(i => i.Status == 0))
                {
                    if (last.Any(i => i.Status == 1))
                    {
                        MySqlORM.DB.Update<OrderLists>().Set(o => o.SendStatus == 3).Where(o => o.Id == myOrder.Id).ExecuteAffrows();
                    }
                    else //0未发送
                    {
                        MySqlORM.DB.Update<OrderLists>().Set(o => o.SendStatus == 0).Where(o => o.Id == myOrder.Id).ExecuteAffrows();
                    }
                }
                else //已经全部发送完成1
                {
                    MySqlORM.DB.Update<OrderLists>().Set(o => o.SendStatus == 1).Where(o => o.Id == myOrder.Id).ExecuteAffrows();
                }
                // Sent in every case once the task gets this far, whether the print succeeded or
                // failed.
                Notification.NotifyClient(order.Order.Id, order.Order.TableId, operatorId, (int)MqttMsgType.SendOrder);
            });
        }


        #region IDisposable Implementation

        /// <summary>
        /// Standard dispose pattern. It only sets _disposed; the shared static semaphore is not
        /// disposed by any instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
                // No unmanaged resources to dispose for this class
            }
        }

        ~SyncOrderService()
        {
            Dispose(false);
        }

        /// <summary>
        /// Semaphore release with a retry and an emergency fallback
        /// </summary>
        private static void SafeReleaseSemaphore(string executionId)
        {
            // Tries a release, retries once straight away, and then calls TryEmergencyRelease,
            // which only writes diagnostics and does not touch the semaphore.
            var attemptResult = TryReleaseSemaphore(executionId, "PRIMARY");
            if (!attemptResult)
            {
                // Single retry with no delay
                attemptResult = TryReleaseSemaphore(executionId, "SECONDARY");
            }

            if (!attemptResult)
            {
                // The health check will catch this and start recovery
                TryEmergencyRelease(executionId);
            }
        }

        /// <summary>
        /// Attempt semaphore release
        /// </summary>
        private static bool TryReleaseSemaphore(string executionId, string layer)
        {
            // Returns true on a release, and also on ObjectDisposedException or
            // SemaphoreFullException, which both count as the semaphore needing no release.
            // Returns false for any other exception.
            try
            {
                if (semaphore != null)
                {
                    // With a maximum count of 1, releasing while the count is already 1 throws
                    // SemaphoreFullException, which the handler below counts as success.
                    semaphore.Release();
                    try
                    {
                        Logger.Info($"[{executionId}] {layer}: 信号量释放成功");
                        return true;
                    }
                    catch
                    {
                        // Even logging failed, but semaphore is released - this is still success
                        return true;
                    }
                }
                return false;
            }
            catch (ObjectDisposedException)
            {
                try
                {
                    Logger.Info($"[{executionId}] {layer}: 信号量已被释放 (正常)");
                }
                catch { }
                return true;
            }
            catch (SemaphoreFullException)
            {
                // Semaphore is already at max, maybe released by another thread
                try
                {
                    Logger.Info($"[{executionId}] {layer}: 信号量已达到最大值 (正常)");
                }
                catch { }
                return true;
            }
            catch (Exception ex)
            {
                try
                {
                    Logger.Exception($"[{executionId}] {layer}: 信号量释放异常: {ex.Message}");
                }
                catch { } // Even logging failed
                return false;
            }
        }

        /// <summary>
        /// Emergency release method for critical situations
        /// </summary>
        private static void TryEmergencyRelease(string executionId)
        {
            // Writes a debug line and tries to write an Event Log warning. Every failure is
            // swallowed, so this method never throws back into the finally block of RunAsync.
            try
            {
                // Log the critical condition
                System.Diagnostics.Debug.WriteLine($"[{executionId}] EMERGENCY: 尝试紧急信号量恢复");

                try
                {
                    System.Diagnostics.EventLog.WriteEntry("ralnoTia", $"Emergency semaphore recovery attempted for execution {executionId}",
                        System.Diagnostics.EventLogEntryType.Warning);
                }
                catch
                {
                    System.Diagnostics.Debug.WriteLine($"[{executionId}] CRITICAL: All logging methods failed");
                }
            }
            catch { } // Even emergency recovery can't fail the main thread
        }

        #endregion
    }
}
