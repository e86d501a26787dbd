/*
 * Registers a PUT handler that closes the card batch on the terminal assigned to a station and
 * records the result. The station ID from the URL leads to the station row, whose Terminal field
 * leads to the terminal settings. Those settings build a Payment.TerminalPayment and its
 * batch-capable terminal object. When the device reports success, this terminal's card payments
 * that are not yet in a batch are totalled into a new BatchHistories row, then stamped with its
 * ID. The device's BatchResponseModel is returned as JSON, and any exception becomes a 400
 * carrying only its message.
 */
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.Order;
using Payment;
using Payment.Models;
using FreeSql;
using System.Windows.Documents;
using System.Windows;
using Newtonsoft.Json;
using static SimpleHTTP.Common.HttpMethods;

namespace ralnoTia.Routes.V1.Payments
{
    public class BatchStation : BaseRoute
    {
        private string route;
        public BatchStation()
        {
            // Base path comes from GetRoutePath; the handler below is registered at it plus a
            // {StationID} segment, whose value arrives in data.
            route = GetRoutePath(this);

            Route.Add(route + "/{StationID}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The user ID taken from the Authorization header is parsed as uint only
                    // later, when a batch row is written.
                    string token = myRequest.Headers.Get("Authorization");
                    string userID = JWT_Token.GetToken(token);
                    // uint.Parse throws on a negative or non-numeric segment, which the catch
                    // turns into a 400; a value of 0 is rejected explicitly just below.
                    uint stationID = uint.Parse(data["StationID"]);

                    BatchResponseModel batchResponse = null;
                    SettingTerminalLists myTerminalProfile = null;
                    SettingStationLists myStation = null;
                    if (stationID == 0)
                    {
                        throw new InvalidOperationException("No Station Selected!");
                    }
                    myStation = MySqlORM.DB.Select<SettingStationLists>()
                        .Where(s => s.Id == stationID)
                        .ToOne();

                    // The terminal is reached through the station's Terminal field, so a station
                    // without a matching terminal row ends with No Terminal Selected!.
                    myTerminalProfile = MySqlORM.DB.Select<SettingTerminalLists>()
                        .Where(t => t.Id == myStation.Terminal)
                        .ToOne();

                    if (myTerminalProfile == null)
                    {
                        throw new InvalidOperationException("No Terminal Selected!");
                    }

                    // Connection settings are copied from the terminal row, and ECRRefNum is fixed
                    // at "1" for every batch request.
                    PaymentModel paymentData = new PaymentModel()
                    {
                        config = new TerminalConfigModel()
                        {
                            Ip = myTerminalProfile.Ip,
                            Port = myTerminalProfile.Port,
                            CommunicationType = myTerminalProfile.CommunicationType,
                            TimeOut = myTerminalProfile.TimeOut,
                        },
                        ECRRefNum = "1"
                    };
                    // Manufacturer and Model pick the device implementation. getTerminal("batch")
                    // returns it as dynamic, so CloseBatch is bound at run time.
                    Payment.TerminalPayment payment = new Payment.TerminalPayment(paymentData, myTerminalProfile.Manufacturer, myTerminalProfile.Model);

                    dynamic terminal = payment.getTerminal("batch");
                    batchResponse = terminal.CloseBatch();

                    // Only a ResponseCode of "1" counts as success; any other code skips the
                    // bookkeeping, and the device response is still returned with 200. On success,
                    // the unbatched payments are those with BatchId 0 on this terminal,
                    // PaymentMethod 1 and Status 1.
                    if (batchResponse.ResponseCode == "1")
                    {
                        // Add Batch History
                        BatchHistories batch = new BatchHistories();

                        // Calc Batch Amount
                        List<OrderPayments> payments = MySqlORM.DB.Select<OrderPayments>()
                            .Where(o => o.BatchId == 0)
                            .Where(o => o.Terminal == myTerminalProfile.Id)
                            .Where(o => o.PaymentMethod == 1)
                            .Where(o => o.Status == 1)
                            .ToList();
                        // With no matching payments no BatchHistories row is written, so BatchId
                        // in the response keeps whatever CloseBatch set.
                        if (payments.Any())
                        {
                            batch.OperatorId = uint.Parse(userID);
                            batch.StationId = 0;
                            batch.TerminalId = myTerminalProfile.Id;
                            // Example: for payments of Paid 10 / Tips 2 and Paid 20 / Tips 3, Tips
                            // is 5, Amount is 35 (paid plus tips) and Transaction is 2.
                            batch.Tips = payments.Sum(r => r.Tips);
                            batch.Amount = payments.Sum(r => r.Paid + r.Tips);
                            batch.Transaction = payments.Count();

                            // InsertOrUpdate returns the stored entity, whose Id is needed both
                            // for the response and for marking the payments.
                            BatchHistories myBatch = MySqlORM.DB.GetGuidRepository<BatchHistories>().InsertOrUpdate(batch);

                            // The update below repeats the selection filter, so it marks the rows
                            // still unbatched for this terminal when it runs. Once marked, those
                            // payments no longer match BatchId 0 and stay out of the next batch.
                            batchResponse.BatchId = myBatch.Id;

                            // Update Payments
                            MySqlORM.DB.Update<OrderPayments>().Set(o => o.BatchId == myBatch.Id)
                                .Where(o => o.BatchId == 0)
                                .Where(o => o.Terminal == myTerminalProfile.Id)
                                .Where(o => o.PaymentMethod == 1)
                                .Where(o => o.Status == 1)
                                .ExecuteAffrows();
                        }
                    }

                    string json = SerializeData(batchResponse);
                    myResponse.WithContentType("application/json").WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // Every failure, including parse errors and the explicit
                    // InvalidOperationException cases, returns 400 with the exception message as
                    // the body.
                    myResponse.WithContentType("application/json").WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.PUT.ToString());
        }
    }
}
