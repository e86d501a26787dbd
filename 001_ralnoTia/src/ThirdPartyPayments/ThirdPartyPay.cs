/*
 * Wraps a configured third-party payment provider for the point of sale and reconciles pending
 * provider payments in the background. The constructor loads the active SystemThirdPartyPayments
 * row for a key, parses its Parameters JSON and builds a ThirdPartyPayment, to which most public
 * methods delegate directly. ThirdPartyPayTranQuery starts a thread that queries each pending
 * OrderThirdpartyPayments row about every 60 seconds. On success it writes tips and status into
 * the order tables and notifies a socket server, while rows the provider reports invalid are
 * deleted.
 */
using FreeSql;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SocketLibrary;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ThirdPartyPayments;
using uServe.Utils;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Models;

namespace ralnoTia.ThirdPartyPayments
{
    /// <summary>
    /// 第三方支付
    /// </summary>
    public class ThirdPartyPay
    {
        private string ResponseResult { get; set; } = null;
        private string ReferenceId { get; set; } = null;
        private string QRCodeURL { get; set; } = null;
        private SystemThirdPartyPayments PaymentsAPI { get; set; }
        private JObject Params { get; set; } = null;
        /// <summary>
        /// 第三方支付
        /// </summary>
        private ThirdPartyPayment ThirdPartyPayObj { get; set; }
        /// <summary>
        /// 第三方支付
        /// </summary>
        /// <param name="key"></param>
        public ThirdPartyPay(String key)
        {
            try
            {
                // Only a row with Status 1 and a matching Key is used; if none exists, the method
                // returns and both PaymentsAPI and ThirdPartyPayObj stay null, yet the object is
                // still constructed.
                PaymentsAPI = MySqlORM.DB.Select<SystemThirdPartyPayments>()
                .Where(p => p.Status == 1)
                .Where(p => p.Key == key)
                .ToOne();

                if (PaymentsAPI == null) return;

                // Parameters must hold a JSON object; an array or scalar makes the cast throw, the
                // empty catch swallows it, and ThirdPartyPayObj stays null.
                Params = (JObject)JsonConvert.DeserializeObject(PaymentsAPI.Parameters);
                ThirdPartyPayObj = new ThirdPartyPayment(PaymentsAPI.Key, Params);
            }
            catch { }
        }
        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="amount"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public object Pay(decimal amount, JObject param = null)
        {
            // Delegates directly, so it needs a constructor call that found an active provider.
            return ThirdPartyPayObj.Pay(amount, param);
        }
        /// <summary>
        /// 生成支付QR码
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="paymentId"></param>
        /// <returns></returns>
        public System.Drawing.Image GetQRCode(uint orderNo, uint paymentId,decimal amount)
        {
            // Returns null when no active provider row was loaded.
            if (PaymentsAPI == null) return null;
            
            // The provider's GetQRCode runs first with the order data, and the QR URL is read from
            // it only afterwards through GetQRCodeURL.
            ThirdPartyPayObj.GetQRCode(orderNo, paymentId, amount);

            try
            {
                System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
                var stream = client.GetStreamAsync(ThirdPartyPayObj.GetQRCodeURL());
                // The image is downloaded by blocking on Result; any failure, such as an
                // unreachable URL or non-image data, ends in the null return.
                return System.Drawing.Image.FromStream(stream.Result);
            }
            catch { }
            return null;
        }
        /// <summary>
        /// 生成支付QR码
        /// </summary>
        /// <param name="_QRCodeURL"></param>
        /// <returns></returns>
        public System.Drawing.Image GetQRCode(string _QRCodeURL)
        {
            // This overload still requires a loaded provider row even though it only downloads the
            // given URL.
            if (PaymentsAPI == null) return null;
            try
            {
                System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
                var stream = client.GetStreamAsync(_QRCodeURL);
                return System.Drawing.Image.FromStream(stream.Result);
            }
            catch { }
            return null;
        }
        /// <summary>
        /// 获取小费
        /// </summary>
        /// <returns></returns>
        public Decimal GetTips()
        {

            // Null or empty tip text maps to 0; otherwise Decimal.Parse with the current culture
            // is used, so "2.50" gives 2.50.
            if (String.IsNullOrEmpty(ThirdPartyPayObj.GetTips())) return 0;
            return Decimal.Parse(ThirdPartyPayObj.GetTips());
        }
        /// <summary>
        /// 获取支付实付
        /// </summary>
        /// <returns></returns>
        public Decimal GetSaleAmount()
        {

            // Same rule as GetTips, applied to the provider's sale amount text.
            if (String.IsNullOrEmpty(ThirdPartyPayObj.GetSaleAmount())) return 0;
            return Decimal.Parse(ThirdPartyPayObj.GetSaleAmount());
        }
        /// <summary>
        /// 获取支付结果
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetResult(object param = null)
        {
            return ThirdPartyPayObj.GetResult(param);
        }
        /// <summary>
        /// 响应前端
        /// </summary>
        /// <returns></returns>
        public string Response()
        {
            return ThirdPartyPayObj.Response();
        }

        /// <summary>
        /// 获取 支付ID 
        /// </summary>
        /// <returns></returns>
        public string GetReferenceId() 
        {
            return ThirdPartyPayObj.GetReferenceId();  
        }
        /// <summary>
        /// The polling loop treats true as a completed payment and reads tips from the provider
        /// right after it.
        /// </summary>
        public bool TransactionQuery(string _reference)
        {
            return ThirdPartyPayObj.TransactionQuery(_reference);  
        }
        /// <summary>
        /// 检查交易是否无效
        /// </summary>
        /// <returns></returns>
        public bool CheckInvalidTransaction(string _reference)
        {
            // The polling loop deletes a pending row when this returns true after TransactionQuery
            // returned false.
            return ThirdPartyPayObj.CheckInvalidTransaction(_reference);  
        }

        /// <summary>
        /// 交易查询异常时，发起冲正
        /// </summary>
        /// <param name="_reference"></param>
        /// <returns></returns>
        public bool TransactionVoid(string _reference)
        {
            return ThirdPartyPayObj.TransactionVoid(_reference);
        }
        public void ThirdPartyPayTranQuery()
        {
            // Nothing starts unless the constructor loaded both the provider row and its payment
            // object.
            if (PaymentsAPI == null || ThirdPartyPayObj == null) return;
            ThreadStart childref = new ThreadStart(ThreadThirdPartyPayTranQuery);
            Thread childThread = new Thread(childref);
            childThread.Start();
            childThread.IsBackground = true;
        }
        private void ThreadThirdPartyPayTranQuery()
        {
            var Params = (JObject)JsonConvert.DeserializeObject(PaymentsAPI.Parameters);

            while (true )
            {
                try
                {
                    // Status 0 marks a provider payment not yet confirmed; each pass reloads every
                    // such row, with no filter by provider key.
                    List<OrderThirdpartyPayments> payments = MySqlORM.DB.Select<OrderThirdpartyPayments>()
                        .Where(p => p.Status == 0)
                        .ToList();

                    // With no pending rows the method returns and the thread ends after the
                    // finally block's 60-second sleep; polling resumes only if
                    // ThirdPartyPayTranQuery is called again.
                    if (payments.Count == 0) return;
                    
                    foreach (var payment in payments)
                    {
                        // Rows without a reference cannot be queried and stay at Status 0.
                        if (string.IsNullOrEmpty(payment.ReferenceId)) continue;
                        // GetTips is read after this query, so tips reflect the provider's answer
                        // for this reference.
                        if (TransactionQuery(payment.ReferenceId))
                        {
                            //更新小费
                            MySqlORM.DB.Update<OrderPayments>()
                                        .Set(p => p.Tips, GetTips())
                                        .Where(p => p.Id == payment.PaymentId)
                                        .ExecuteAffrows();

                            MySqlORM.DB.Update<OrderLists>()
                                        .Set(p => p.Tips + GetTips()) 
                                        .Where(p => p.Id == payment.OrderId)
                                        .ExecuteAffrows();
                            
                            //更新 
                            MySqlORM.DB.Update<OrderThirdpartyPayments>()
                                        .Set(p => p.Status, 1) 
                                        .Where(p => p.Id == payment.Id)
                                        .ExecuteAffrows();
                            //检查是否付款完成
                            var orderpayment = MySqlORM.DB.Select<OrderPayments>()
                                .Where(p => p.Id == payment.PaymentId).ToOne();
                            // The payment is reloaded after the tip update so CheckPayment sees
                            // the new tips; if the row is missing, both the check and the
                            // notification are skipped.
                            if(orderpayment!=null)
                            {
                                //检查是否付款完成
                                PaymentFunction.CheckPayment(orderpayment);
                                // Code 3 is sent only for payments tied to an order, using the
                                // pending row's OrderId and PaymentId.
                                if(orderpayment.OrderId != 0)
                                {
                                    NotifyClient(payment.OrderId, payment.PaymentId, 3);
                                }
                            }
                        }
                        else
                        {
                            // Rows that are neither paid nor reported invalid stay at Status 0 and
                            // are queried again on the next pass.
                            if(CheckInvalidTransaction(payment.ReferenceId))
                            {
                                //删除无效  
                                MySqlORM.DB.Delete<OrderThirdpartyPayments>() 
                                            .Where(p => p.Id == payment.Id)
                                            .ExecuteAffrows();
                            }
                        }
                    }
                } catch(Exception ex)
                {
                    // A failure anywhere in a pass is logged and the remaining rows of that pass
                    // are skipped; the loop retries after the sleep.
                    Logger.Exception(ex);
                }
                finally
                {
                    //ThreadThirdPartyPayTranQuery 线程 每60秒以此来解决 上次未付款的问题
                    Thread.Sleep(TimeSpan.FromSeconds(60));
                }
            }
        }

        /// <summary>
        /// The work runs on a pool task and the method returns at once, so callers never see socket
        /// errors.
        /// </summary>
        protected void NotifyClient(ulong OrderId = 0, uint? PaymentId = null, int code = 3) {

            Task.Run(() => {
                var SocketIP = System.Configuration.ConfigurationManager.AppSettings["server_address"];

                // A server_address containing localhost is rewritten to this machine's IP when one
                // is found; otherwise the configured address is kept.
                if (SocketIP.Contains("localhost"))
                {
                    var localIP = ralnoTia.Common.IpHelper.GetLocalIPAddress();
                    if (!string.IsNullOrEmpty(localIP))
                    {
                        SocketIP = SocketIP.Replace("localhost", localIP);
                    }
                }
                // socket_port must parse as an integer.
                int SocketPort = int.Parse(System.Configuration.ConfigurationManager.AppSettings["socket_port"]);

                var response = new SocketMessage();
                var message = new WebSocketOrder();
                message.OrderId = OrderId;
                message.PaymentId = PaymentId;

                response.Code = code;
                response.Message = "Ok";
                response.Data = message;
                // The payload is the JSON of a SocketMessage with Code, the message "Ok", and the
                // order and payment ids in Data.
                var socketMessage = this.SerializeData(response);

                try
                {
                    // Each notification opens a new connection, sends once and disposes it; errors
                    // are written only to the console.
                    using (SocketLibrary.ConnectedSocket connectedSocket = new SocketLibrary.ConnectedSocket(SocketIP, SocketPort))
                    { 
                        connectedSocket.Send(socketMessage);    
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            
            });
            return;
        }

        protected String SerializeData(object Value)
        {
            return JsonConvert.SerializeObject(Value);
        }


    }

}
