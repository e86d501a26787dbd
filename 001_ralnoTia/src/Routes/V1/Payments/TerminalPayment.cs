/*
 * Registers two HTTP endpoints that talk to a payment terminal. The GET endpoint reads the
 * terminal linked to the station named in the StationID header, can check its merchant ID, and
 * returns the terminal's info. The POST endpoint takes an order payment as JSON and builds a
 * terminal sale request from the station's terminal settings. It runs the sale, then re-queries
 * the transaction if the first answer is not approved. For PAX terminals, paxProcessing stores the
 * approved payment, tips and split status, and its saved record feeds the loyalty-points log that
 * follows. Both endpoints send gzip-wrapped JSON, and failures return HTTP 400 with the exception
 * message.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Payment.Models;
using SimpleHttp;
using SimpleHTTP.Common;
using Payment;
using System.Linq;
using System.Diagnostics;
using ralnoTia.Entity;
using System.Configuration;
using Payment.Common.Pax;
using ralnoTia.Entity.Order;
using FreeSql;
using System.Linq.Expressions;
using Payment.Enum.Pax;
using ralnoTia.Entity.Setting;
using ralnoTia.Common;
using System.ComponentModel;

namespace ralnoTia.Routes.V1.Payments
{
    /// <summary>
    /// Both routes are added in the constructor, so they exist as soon as one instance of this
    /// class is built; the instance's SavePath is shared by the POST route and paxProcessing.
    /// </summary>
    public class TerminalPayment : BasePayment
    {
        string route;
        /// <summary>
        /// The date is read once, when the instance is built, so every signature this instance
        /// saves goes under that day's folder, not under the day of the payment.
        /// </summary>
        private string SavePath = $"signature\\{DateTime.Now.ToString("yyyyMMdd")}\\";

        public TerminalPayment()
        {
            route = GetRoutePath(this);
            // GET on the base route: reads terminal information for the station given in the
            // StationID header.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // A missing header leads to the explicit error below, but a value that is not
                    // an unsigned integer makes uint.Parse throw, and that also ends in a 400
                    // response.
                    var stationID = myRequest.Headers.Get("StationID");
                    SettingTerminalLists myData = null;
                    SettingStationLists myStation = null;

                    // 检查 ID 是否为空
                    if (stationID == null)
                    {
                        throw new InvalidOperationException("No Station Selected!");
                    }
                    // The station row gives the terminal id; the terminal row gives the connection
                    // settings used to reach the device.
                    myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne()!;
                    myData = MySqlORM.DB.Select<SettingTerminalLists>().Where(t => t.Id == myStation.Terminal).ToOne();
                    if (myData == null)
                    {
                        throw new InvalidOperationException("No Terminal Selected!");
                    }
                    PaymentModel paymentModel = new PaymentModel();
                    TerminalConfigModel terminalConfig = new TerminalConfigModel();
                    terminalConfig.Ip = myData.Ip;
                    terminalConfig.Port = myData.Port;
                    terminalConfig.CommunicationType = myData.CommunicationType;
                    terminalConfig.TimeOut = myData.TimeOut;
                    paymentModel.config = terminalConfig;
                    // The ECR reference is the local time down to the second, for example
                    // 20240115093012, so two requests in the same second get the same reference.
                    paymentModel.ECRRefNum = DateTime.Now.ToString("yyyyMMddHHmmss");
                    // The device is chosen from the terminal row's manufacturer and model, and
                    // getTerminal("payment") returns the object whose methods talk to it.
                    var terminalInstance = new Payment.TerminalPayment(paymentModel, myData.Manufacturer!, myData.Model!);
                    var terminalInvoker = terminalInstance.getTerminal("payment");

                    // The result is dynamic and is serialized unchanged as the response body.
                    dynamic terminalInfoResponse = terminalInvoker.GetTerminalInfo();

                    // 获取 appSettings 中的 mid 值
                    string midFromAppSettings = ConfigurationManager.AppSettings["mid"];
                    // The MID check is skipped only when the setting is exactly "-1"; if the key
                    // is missing the value is null, which is not "-1", so the check runs.
                    if (midFromAppSettings != "-1")
                    {
                        // The reply is read as "status-value": a status of "1" carries an
                        // encrypted MID after the hyphen, and a status of "0" means the terminal
                        // gave no info. With any other status the request goes on without a check.
                        string terminalMid = Convert.ToString(terminalInvoker.GetTerminalMID());

                        // 以连字符分割 terminalMid
                        string[] terminalInfoParts = terminalMid.Split('-');

                        if (terminalInfoParts[0] == "1")
                        {
                            // 检查终端信息中的 MID 是否与终端设置中的 MID 匹配
                            try
                            {
                                // Decrypted MID is compared with the MID stored for the terminal;
                                // for a "1" reply, index 1 must exist or the split array access
                                // throws.
                                if (myData.MID != Encrypt.StringDecrypt(terminalInfoParts[1]))
                                {
                                    throw new InvalidOperationException($"MID ERROR!");
                                }
                            }
                            catch (Exception ex)
                            {
                                // Wrapping with ex.ToString() puts the whole inner exception text,
                                // stack trace included, into the message returned with status 400.
                                throw new InvalidOperationException(ex.ToString());
                            }
                        }
                        else if (terminalInfoParts[0] == "0")
                        {
                            throw new InvalidOperationException($"Can Not Get Terminal Infomation");
                        }
                    }

                    string result = SerializeData(terminalInfoResponse);

                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);

                    // GZipResponse writes the body with the status and headers set just above, so
                    // those calls must come first.
                    GZipResponse(result, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());
            // POST on route/{station}: runs a sale on the station's terminal and stores the
            // result. The body is an OrderPayments JSON, and the StationID, OperatorID,
            // Authorization and Locked headers are read.
            Route.Add(route + "/{station}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var body = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            // Reads the whole body with the request's declared encoding before
                            // deserializing; a body that deserializes to null fails at the first
                            // use of payment.
                            var jsonData = reader.ReadToEnd();

                            var payment = Newtonsoft.Json.JsonConvert.DeserializeObject<OrderPayments>(jsonData);
                            PaymentModel paymentModel = new PaymentModel();
                            TerminalConfigModel terminalConfig = new TerminalConfigModel();
                            // The OperatorID header defaults to 0 and is used only for the client
                            // notification; the operator stored on the payment comes from the JWT
                            // instead.
                            var operatorId = myRequest.Headers.Get("OperatorID") == null ? 0 : uint.Parse(myRequest.Headers.Get("OperatorID"));
                            uint? loyaltyid = payment.LoyaltyID;

                            //取JWT 中的operatorID
                            var jwt = myRequest.Headers.Get("Authorization");
                            // oid is parsed with uint.Parse further down, so a token that gives no
                            // number aborts the request with 400.
                            var oid = JWT_Token.GetToken(jwt);

                            var locked = myRequest.Headers.Get("Locked");
                            // The Locked header carries a version value; if the order's stored
                            // Locked value differs, or the order does not exist, the payment is
                            // refused before the terminal is touched.
                            if (locked != null)
                            {
                                //避免正在更改支付同时，订单信息改变
                                var order = MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == payment.OrderId).Where(o => o.Locked == locked).ToOne();
                                // WarningException gets its own catch, which answers with HTTP 200
                                // and the message rather than 400.
                                if (order == null) throw new WarningException($"Order changed");
                            }

                            // The station in the URL path picks the terminal; when the ToOne
                            // lookups find no row, the next dereference throws and the request
                            // returns 400.
                            var stationID = data["station"];
                            // 检查 ID 是否为空
                            if (stationID == null)
                            {
                                throw new InvalidOperationException("No Station Selected!");
                            }
                            var myStationProfile = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();
                            var terminal = MySqlORM.DB.Select<SettingTerminalLists>().Where(t => t.Id == myStationProfile!.Terminal).ToOne()!;
                            if (terminal.Manufacturer == null || terminal.Manufacturer == string.Empty)
                            {
                                throw new InvalidOperationException("No Manufacturer Selected!");
                            }
                            OrderPayments orderPayment = new OrderPayments();
                            orderPayment.Type = payment.Type;
                            orderPayment.OrderId = payment.OrderId;
                            // The StationID header must still be present and numeric, because this
                            // parse runs even though the path station overwrites the value a few
                            // lines later.
                            orderPayment.Station = int.Parse(myRequest.Headers.Get("StationID"));
                            orderPayment.PaymentMethod = payment.PaymentMethod;
                            orderPayment.Tax = payment.Tax;
                            // Tips are kept at 100 times the incoming value: a tip of 5 is stored
                            // as 500, and paxProcessing divides by 100 again when it compares
                            // amounts.
                            orderPayment.Tips = payment.Tips * 100;
                            orderPayment.Cdp = payment.Cdp;
                            orderPayment.Gratuity = payment.Gratuity;
                            orderPayment.DeliveryFee = payment.DeliveryFee;
                            orderPayment.ServiceFee = payment.ServiceFee;
                            orderPayment.Discount = payment.Discount;
                            orderPayment.DiscountTag = payment.DiscountTag;
                            orderPayment.Total = payment.Total;
                            orderPayment.OperatorId = uint.Parse(oid);
                            // The incoming Paid includes the tip, so the tip is taken off: Paid 25
                            // with Tips 5 gives a charged amount of 20.
                            orderPayment.Paid = payment.Paid - payment.Tips;
                            orderPayment.Change = payment.Change;
                            // The station from the URL path replaces the one taken from the
                            // header.
                            orderPayment.Station = int.Parse(stationID);
                            orderPayment.SplitId = payment.SplitId;
                            orderPayment.ExtralType = payment.ExtralType;
                            orderPayment.IsOnlineTips = payment.IsOnlineTips;
                            orderPayment.EcrRefNum = DateTime.Now.ToString("yyyyMMddHHmmss");

                            // Orders with id 0 skip this lookup; a non-zero id with no matching
                            // order row throws here.
                            if (payment.OrderId != 0)
                            {
                                var order = MySqlORM.DB.Select<OrderLists>(payment.OrderId).ToOne();
                                orderPayment.ServerId = order.OperatorId;
                            }

                            terminalConfig.Ip = terminal.Ip;
                            terminalConfig.Port = terminal.Port;
                            // Communication type is upper-cased so later comparisons do not depend
                            // on how it was entered in settings.
                            terminalConfig.CommunicationType = terminal.CommunicationType.ToUpper();
                            terminalConfig.TimeOut = terminal.TimeOut;
                            terminalConfig.Manufacturer = terminal.Manufacturer;

                            // PAX 需要授权文本内包含签名打印
                            if (terminal.PinpadSignature == 1 && terminal.IsScreenPinpad == 0)
                            {
                                terminalConfig.PinpadSignature = terminal.PinpadSignature;
                                paymentModel.ExtData += "<SignatureCapture>1</SignatureCapture><GetSign>1</GetSign>";
                                // Signature files go to the application base directory plus
                                // SavePath, and CheckDir is called before the path is handed to
                                // the terminal.
                                string dir = AppDomain.CurrentDomain.BaseDirectory + "\\" + SavePath;
                                HelperFunctions.CheckDir(dir);
                                paymentModel.SigSavePath = dir;
                            }
                            // Tips are asked for on the pinpad only for payments of Type 1, and
                            // only on terminals whose IsScreenPinpad is 0.
                            if (terminal.PinpadTipAdjustment == 1 && orderPayment.Type == 1 && terminal.IsScreenPinpad == 0)
                            {
                                terminalConfig.PinpadTipAdjustment = terminal.PinpadTipAdjustment;
                                paymentModel.ExtData += "<TipRequest>1</TipRequest>";
                            }
                            // The Force tag is added only for Type 1 payments when the request
                            // sets IsForceDuplicate to 1.
                            if (payment.IsForceDuplicate == 1 && orderPayment.Type == 1)
                            {
                                paymentModel.ExtData += "<Force>T</Force>";
                            }
                            paymentModel.config = terminalConfig;
                            // Amount is the charged amount without the tip; TipAmt is the stored
                            // tip printed with no decimals, so a tip of 5 is sent as "500".
                            paymentModel.Amount = orderPayment.Paid.ToString();
                            paymentModel.TipAmt = (orderPayment.Tips).ToString("F0");
                            if (orderPayment.ExtralType == 1)
                            {
                                // Enum names are turned into the terminal's text by changing
                                // underscores to spaces; ExtralType 1 limits the sale to credit,
                                // any other value allows all card types.
                                paymentModel.EdcType = PaxEnums.EdcType.CREDIT.ToString("G").Replace('_', ' ');
                            }
                            else
                            {
                                paymentModel.EdcType = PaxEnums.EdcType.ALL.ToString("G").Replace('_', ' ');
                            }
                            paymentModel.TransType = PaxEnums.TransType.SALE.ToString("G").Replace('_', ' ');
                            paymentModel.ECRRefNum = orderPayment.EcrRefNum;
                            // Only the manufacturer is passed here, with an empty model, unlike
                            // the GET route.
                            var terminalInstance = new Payment.TerminalPayment(paymentModel, terminalConfig.Manufacturer, string.Empty);
                            var terminalInvoker = terminalInstance.getTerminal("payment");
                            PaymentResponseModel paymentResponseModel = new PaymentResponseModel();
                            dynamic myreturnRes = null;
                            // 验证是是否为 NULL， NULL 为禁止付款状态
                            if (terminalInvoker != null)
                            {
                                dynamic responseMakepayment = terminalInvoker.MakePayment();
                                // The dynamic result is taken as a PaymentResponseModel, and the
                                // order, station, terminal and operator ids are then set on it for
                                // paxProcessing to store.
                                paymentResponseModel = responseMakepayment;
                                paymentResponseModel.OrderId = orderPayment.OrderId;
                                paymentResponseModel.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                                paymentResponseModel.TerminalId = terminal.Id;
                                paymentResponseModel.OperatorId = uint.Parse(oid);
                                // Any code other than "1" is treated as not approved, so the
                                // transaction is looked up again through the report interface;
                                // when it is found, its code and card fields replace the ones from
                                // the sale reply.
                                if (paymentResponseModel.ResponseCode != "1")
                                {
                                    var terminalInvoker2 = terminalInstance.getTerminal("report");
                                    dynamic responseChecktransaction = terminalInvoker2.CheckPayment(paymentResponseModel);
                                    if (responseChecktransaction != null)
                                    {
                                        paymentResponseModel.ResponseCode = responseChecktransaction.ResponseCode;
                                        paymentResponseModel.ResponseData.AuthCode = responseChecktransaction.AuthCode;
                                        paymentResponseModel.ResponseData.RefNum = responseChecktransaction.RefNum;
                                        paymentResponseModel.ResponseData.CardType = responseChecktransaction.CardType;
                                        paymentResponseModel.ResponseData.BogusAccountNum = responseChecktransaction.BogusAccountNum;
                                        paymentResponseModel.ResponseData.ApprovedAmount = responseChecktransaction.ApprovedAmount;
                                        paymentResponseModel.ResponseData.ExtData = responseChecktransaction.ExtData;
                                    }
                                }
                                // Only "PAX" has a handler; for any other manufacturer myreturnRes
                                // stays null and nothing is stored.
                                switch (terminalConfig.Manufacturer)
                                {
                                    case "PAX":
                                        // PAX 终端专用方法入库
                                        myreturnRes = paxProcessing(paymentResponseModel, orderPayment);
                                        break;
                                }
                            }
                            else
                            {
                                myreturnRes = null;
                            }

                            //为了积分必须要先知道实付的金额;
                            decimal approvedAmount = orderPayment.ApprovedAmount;

                            // Points are given only when the payment method is not 4, a loyalty id
                            // above zero was sent, and something was approved. The approved amount
                            // is filled in by paxProcessing only for an approved PAX sale.
                            if (payment.PaymentMethod != 4 && loyaltyid != null && loyaltyid > 0 && approvedAmount > 0)
                            {
                                //处理积分
                                var mySettings = MySqlORM.DB.Select<LoyaltyRules>().ToList();
                                // The rule with Key "POINT" must exist and have Status 1,
                                // otherwise no points are given.
                                LoyaltyRules rules = mySettings.Where(r => r.Key == "POINT").FirstOrDefault();
                                if (rules != null && rules.Status == 1)
                                {
                                    //添加会员消费积分
                                    var p = Newtonsoft.Json.Linq.JObject.Parse(rules.Data);
                                    // Points per unit spent are Points divided by Value from the
                                    // rule's JSON; with Points 1 and Value 2, an approved 25.50
                                    // gives 12.75, which the truncation below cuts to 12.
                                    decimal value = Convert.ToDecimal(p["Points"]) / Convert.ToDecimal(p["Value"]);
                                    decimal points = approvedAmount * value;

                                    //全部向下圆整
                                    points = Math.Truncate(points);

                                    LoyaltyPointsLogs loyaltyPointsLog = new LoyaltyPointsLogs();
                                    loyaltyPointsLog.Type = 1;
                                    loyaltyPointsLog.CustomerId = loyaltyid.Value;
                                    loyaltyPointsLog.OrderId = orderPayment.OrderId;
                                    loyaltyPointsLog.Cost = approvedAmount;
                                    loyaltyPointsLog.Point = points;
                                    loyaltyPointsLog.Status = 1;
                                    // Links the log to the payment row saved in paxProcessing,
                                    // which is reached only when myreturnRes is not null.
                                    loyaltyPointsLog.TransId = myreturnRes.ResponseModel.Id;

                                    // The log row and the customer's Points and SalesPoints
                                    // increases are written in one transaction, so they are saved
                                    // or dropped together.
                                    MySqlORM.DB.Transaction(() =>
                                    {
                                        MySqlORM.DB.GetRepository<LoyaltyPointsLogs>().InsertOrUpdate(loyaltyPointsLog);
                                        MySqlORM.DB.Update<LoyaltyCustomers>()
                                            .Set(c => c.Points == c.Points + points)
                                            .Set(c => c.SalesPoints == c.SalesPoints + points)
                                            .Where(c => c.Id == loyaltyPointsLog.CustomerId)
                                            .ExecuteAffrows();
                                    });
                                }
                            }
                            // A null result, from a missing invoker or a manufacturer without a
                            // handler, is serialized as the body of a 200 response.
                            string res = SerializeData(myreturnRes);

                            // 验证是否需要打印
                            PaymentFunction.CheckPayment(orderPayment);
                            
                            // 直接传递 type
                            if (payment.OrderId != 0)
                            {
                                // Notifies clients only for real orders, passing the header
                                // operator id, which may be 0.
                                NotifyClient(payment.OrderId, payment.TableId, operatorId, 1);
                            }

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(res, myRequest, myResponse);
                        }
                    }
                }
                catch(WarningException wEx)
                {
                    // The order-changed case ends here with HTTP 200, so the caller tells it apart
                    // by the message text, not by the status code.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(wEx.Message, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.POST.ToString());
        }
        /// <summary>
        /// Stores an approved PAX sale. For response code "1" it fills orderPayment from the
        /// terminal reply, adjusts paid and tip amounts to what was approved, and inserts the
        /// payment with order and split tip updates in one transaction. The saved row is put on
        /// ResponseModel, and the same response object is returned. Any other code returns the
        /// object unchanged and writes nothing.
        /// </summary>
        private object paxProcessing(PaymentResponseModel myEntity, OrderPayments orderPayment)
        {
            if (myEntity.ResponseCode == "1")
            {
                // 存储支付记录
                try
                {
                    // Errors in this block are only written to debug output, and the insert below
                    // still runs with whatever fields were set before the failure.
                    orderPayment.OrderId = myEntity.OrderId;
                    orderPayment.Station = myEntity.StationId;
                    orderPayment.Terminal = myEntity.TerminalId;
                    orderPayment.OperatorId = myEntity.OperatorId;
                    orderPayment.PaymentMethod = 1;
                    orderPayment.Status = 1;
                    orderPayment.AuthCode = myEntity.ResponseData.AuthCode;
                    orderPayment.RefNum = myEntity.ResponseData.RefNum;
                    orderPayment.CardNum = myEntity.ResponseData.BogusAccountNum;
                    orderPayment.CardType = myEntity.ResponseData.CardType;
                    // The approved amount text from the terminal goes through commaAmount before
                    // it is compared with Paid.
                    orderPayment.ApprovedAmount = PaxHelper.commaAmount(myEntity.ResponseData.ApprovedAmount);
                    // The stored signature path is relative (SavePath plus the file name), without
                    // the base directory that the file was written under.
                    orderPayment.Signature = SavePath + myEntity.ResponseData.SigFileName;
                    orderPayment.CardTag = myEntity.ResponseData.ExtData;
                    // With Paid 20 and Tips 500: an approval of 18 lowers Paid to 18; an approval
                    // of 23 is not below 20 but is below 25, so Tips becomes 3.
                    if (orderPayment.ApprovedAmount < orderPayment.Paid)
                    {
                        orderPayment.Paid = orderPayment.ApprovedAmount;
                    }
                    else if (orderPayment.ApprovedAmount < orderPayment.Paid + orderPayment.Tips / 100)
                    {
                        orderPayment.Tips = orderPayment.ApprovedAmount - orderPayment.Paid;
                    }
                    // Logging runs on a background task that nothing awaits, and it only writes
                    // when the "logs" setting parses to true.
                    Task.Run(() =>
                    {
                        bool logs = bool.Parse(ConfigurationManager.AppSettings["logs"].ToString());
                        if (logs)
                        {
                            string content = Newtonsoft.Json.JsonConvert.SerializeObject(orderPayment);
                            uServe.Utils.Logger.Exception(content);
                        }
                    });
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                }
                //获取小费数值 更新回真正小费
                string tipValue = PaxHelper.findXMl("TipAmount", myEntity.ResponseData.ExtData);
                // A TipAmount found in the terminal's ExtData, when it is not empty and not "0",
                // replaces the tip worked out above.
                if (!string.IsNullOrEmpty(tipValue) && tipValue != "0")
                {
                    orderPayment.Tips = PaxHelper.commaAmount(tipValue);
                }
                //获取持卡人姓名 更新
                string cardHolder = PaxHelper.findXMl("PLNameOnCard", myEntity.ResponseData.ExtData);
                if (!string.IsNullOrEmpty(cardHolder) && cardHolder != "0")
                {
                    orderPayment.CardHolder = cardHolder;
                }
                // The payment insert, the order and split updates, and setting ResponseModel all
                // happen inside one transaction.
                MySqlORM.DB.Transaction(() =>
                {
                    OrderPayments insert_payment = MySqlORM.DB.GetGuidRepository<OrderPayments>().Insert(orderPayment);
                    // For online tips the order's Tips field is set to this tip; otherwise the tip
                    // is added to the amount already on the order.
                    if (orderPayment.Tips > 0 && orderPayment.IsOnlineTips == 1)
                    {
                        // 修改订单表支付小费字段
                        MySqlORM.DB.Update<OrderLists>(myEntity.OrderId)
                            .Set(p => p.Tips == orderPayment.Tips)
                            .ExecuteAffrows();
                    }
                    else if (orderPayment.Tips > 0)
                    {
                        MySqlORM.DB.Update<OrderLists>(myEntity.OrderId)
                            .Set(p => p.Tips + orderPayment.Tips)
                            .ExecuteAffrows();
                    }
                    // 分账
                    if (orderPayment.SplitId != 0)
                    {
                        // The split total is compared with the approved amounts of all payments on
                        // this order and split, counting the row inserted just above in the same
                        // transaction.
                        OrderSplitLists orderSplitLists = MySqlORM.DB.Select<OrderSplitLists>(orderPayment.SplitId).ToOne();
                        decimal splitAmount = orderSplitLists.Amount;
                        decimal amountPaid = MySqlORM.DB.Select<OrderPayments>()
                             .Where(o => o.OrderId == orderPayment.OrderId)
                             .Where(o => o.SplitId == orderPayment.SplitId)
                             .Sum(o => o.ApprovedAmount);
                        // The split is marked Status 1 once payments reach or pass its amount; for
                        // a split of 50 paid as 30 and then 20, the second payment sets it.
                        if (amountPaid >= splitAmount)
                        {
                            MySqlORM.DB.Update<OrderSplitLists>()
                             .Set(o => o.Status == 1)
                             .Where(o => o.Id == orderPayment.SplitId)
                             .ExecuteAffrows();
                        }
                        // The tip is added to the split's tips on every split payment, whether or
                        // not the split is now fully paid.
                        MySqlORM.DB.Update<OrderSplitLists>()
                            .Where(s => s.Id == orderPayment.SplitId)
                            .Set(o => o.Tips + orderPayment.Tips)
                            .ExecuteAffrows();
                    }
                    // The inserted row is kept on the response so the caller can take its Id for
                    // the loyalty log.
                    myEntity.ResponseModel = insert_payment;
                });
                return myEntity;
            }
            else
            {
                // Non-approved replies come back unchanged, so the caller still sends the
                // terminal's answer and skips loyalty points.
                return myEntity;
            }
        }
    }

}
