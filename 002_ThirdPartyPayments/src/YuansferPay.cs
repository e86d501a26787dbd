/*
 * Generates Yuansfer mixed QR-code payments and queries, voids or checks them by record number.
 * Each constructor builds a YuanpayConfig with the sandbox or production environment and wraps it
 * in a V3 client. GetQRCode builds a fresh instance from Params, sets the amount and tip mode on
 * it, and lets it call GetResult. It then copies the qrcodeUrl, recordNo, tip and saleAmount
 * values from the returned JSON into its own fields, which the getters expose. Pay throws.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Yuansfer_SDK.src.client;
using Yuansfer_SDK.src.config;
using Yuansfer_SDK.src.enums;
using Yuansfer_SDK.request.offline;
using Yuansfer_SDK.src.request.transaction;
using Yuansfer_SDK.src.request.wallet;
using Yuansfer_SDK.src.response.execption;
using Yuansfer_SDK.src.response.offline;
using Yuansfer_SDK.src.response.transaction;
using Yuansfer_SDK.src.response.wallet;

namespace ThirdPartyPayments
{
    public class YuansferPay : IThirdPartyPay
    {
        public string SaleAmount { get; set; } = "0";

        public string MerChantNo { get; set; }
        public string StoreNo { get; set; }
        public string Token { get; set; }
        public string Tax { get; set; } = "";
        public string Tips { get; set; } = "";
        public string NeedTip { get; set; } = "false";
        public string Notes { get; set; }
        public string Description { get; set; }
        public string ReturnURl { get; set; }
        public JObject Params { get; set; }
        public string ReferenceId { get; set; }
        public string QRCodeURL { get; set; }
        public bool TestMode { get; set; } = false;

        public string ResponseResult { get; set; }

        YuanpayClient YuanClient { get; set; }



        /// <summary>
        /// The keys merchantNo, storeNo and token must be present, or ToString throws on null. A
        /// missing testMode gives null, which Convert.ToBoolean turns into false.
        /// </summary>
        public YuansferPay(JObject Params)
        {
            this.Params = Params;
            this.MerChantNo = Params["merchantNo"].ToString();
            this.StoreNo = Params["storeNo"].ToString();
            this.Token = Params["token"].ToString();
            this.TestMode = Convert.ToBoolean(Params["testMode"]);

            YuanpayConfig ypc = new YuanpayConfig();
            ypc.merchantNo = MerChantNo;
            ypc.storeNo = StoreNo;
            ypc.token = Token;

            if (TestMode)
            {
                ypc.env = EnvironmentEnums.SANDBOX.Value;
            }
            else
            {
                ypc.env = EnvironmentEnums.PRODUCT.Value;
            }
            YuanClient = new YuanpayV3Client(ypc);

        }

        /// <summary>
        /// Params stays null here. GetQRCode reads its credentials from Params, so on an instance
        /// built this way its lookup throws, is caught, and ends with null results.
        /// </summary>
        public YuansferPay(string merchantNo, string storeNo, string token, bool testMode = false)
        {


            this.MerChantNo = merchantNo;
            this.StoreNo = storeNo;
            this.Token = token;
            this.TestMode = testMode;

            YuanpayConfig ypc = new YuanpayConfig();
            ypc.merchantNo = MerChantNo;
            ypc.storeNo = StoreNo;
            ypc.token = Token;

            if (TestMode)
            {
                ypc.env = EnvironmentEnums.SANDBOX.Value;
            }
            else
            {
                ypc.env = EnvironmentEnums.PRODUCT.Value;
            }
            YuanClient = new YuanpayV3Client(ypc);

        }
        /// <summary>
        /// orderNo must be a boxed uint, because the cast is an unboxing cast and any other type
        /// throws InvalidCastException. The method returns the result JSON as text when retCode is
        /// "000100", and null for any other code.
        /// </summary>
        public string GetResult(object orderNo)
        {

            GenerateMixedQrcodeRequest request = new GenerateMixedQrcodeRequest();
            Random random = new Random();
            int number = random.Next(1000, 9999);
            request.saleAmount = SaleAmount;
            request.currency = "USD";
            request.settleCurrency = "USD";
            request.needQrcode = "true";
            // The reference is orderNo + 95, then an 18-digit timestamp, then a random number from
            // 1000 to 9998. For example, orderNo 5 starts with "100". The uint sum wraps in an
            // unchecked context, so 4294967295 starts with "94".
            request.reference = ((UInt32)orderNo + 95u).ToString() + DateTime.Now.ToString("yyyyMMddHHmmssffff") + number;
            request.note = Notes;
            request.description = Description;
            request.ipnUrl = ReturnURl;
            // Tax and tip go on the request only when they are non-empty. In tip mode GetQRCode
            // sets Tips to "", so the tip field is left out and needTip "true" is sent.
            if (!string.IsNullOrEmpty(Tax))
            {
                request.tax = Tax;
            }
            if (!string.IsNullOrEmpty(Tips))
            {
                request.tip = Tips;
            }
            request.needTip = NeedTip;
            GenerateMixedQrcodeResponse response = YuanClient.execute<GenerateMixedQrcodeResponse>(request);
            if (response.retCode == "000100")
            {
                return response.result.ToString();
            }
            else
                return null;
        }

        /// <summary>
        /// Returns true whenever the query succeeds, whatever the record's status. An empty
        /// reference returns false without calling the client.
        /// </summary>
        public bool TransactionQuery(string _reference)
        {
            if (string.IsNullOrEmpty(_reference))
                return false;
            MixedQueryRequest request = new MixedQueryRequest();
            request.recordNo = _reference;
            MixedQueryResponse response = YuanClient.execute<MixedQueryResponse>(request);
            if (response.retCode == "000100")
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns true only when the cancel call returns "000100". An empty reference makes no
        /// call.
        /// </summary>
        public bool TransactionVoid(string _reference)
        {
            if (string.IsNullOrEmpty(_reference))
                return false;
            MixedCancelRequest request = new MixedCancelRequest();
            request.recordNo = _reference;
            MixedCancelResponse response = YuanClient.execute<MixedCancelResponse>(request);
            if (response.retCode == "000100")
                return true;
            else
                return false;

        }

        public void GetQRCode(uint orderNo, uint paymentId, decimal amount)
        {
            // These fields are cleared first, so after any failure the getters return null and not
            // values from an earlier payment.
            ResponseResult = null;
            QRCodeURL = null;
            ReferenceId = null;
            try
            {
                // Amount and tip settings go only on this new instance. This instance's own Tips
                // and SaleAmount change only from the response below.
                var Obj = new YuansferPay(Params["merchantNo"].ToString(), Params["storeNo"].ToString(), Params["token"].ToString(), Convert.ToBoolean(Params["testMode"]));
                // decimal.ToString() keeps the scale, so 12.50m is sent as "12.50".
                Obj.SaleAmount = amount.ToString();
                // This compares against "true" ignoring letter case. If tipsRequired is absent,
                // NeedTip keeps its default "false".
                if (Params["tipsRequired"] != null && Params["tipsRequired"].ToString().ToLower() == "true".ToLower())
                {
                    Obj.Tips = "";
                    Obj.NeedTip = "true";
                }
            
                ResponseResult = Obj.GetResult(orderNo);
                if (!string.IsNullOrEmpty(ResponseResult))
                {
                    // A response missing any of these four keys throws before any field is
                    // assigned, and the catch below clears the response result.
                    JObject jObj = (JObject)JsonConvert.DeserializeObject(ResponseResult);
                    string qrcodeUrl = jObj["qrcodeUrl"].ToString();
                    string recordNo = jObj["recordNo"].ToString();
                    string tip = jObj["tip"].ToString();
                    string saleAmount = jObj["saleAmount"].ToString();
                    QRCodeURL = qrcodeUrl;
                    ReferenceId = recordNo;
                    Tips = tip;
                    SaleAmount = saleAmount;
                }
                else
                {
                    // A null or empty result leaves all three cleared fields null.
                    return;
                }
            }
            catch
            {
                // Any exception ends here, from the client call, the unboxing in GetResult or the
                // JSON reads. The field assignments come after every read, so QRCodeURL and
                // ReferenceId stay null.
                ResponseResult = null;
            }
        }

        public string GetQRCodeURL()
        {
            return QRCodeURL;
        }

        public string GetReferenceId()
        {
            return ReferenceId;
        }

        public string Response()
        {
            return ResponseResult;
        }

        public string GetTips()
        {
            return Tips;
        }

        public string GetSaleAmount()
        {
            return SaleAmount;
        }

        /// <summary>
        /// Sends a query request, so the record is left untouched. It returns true only when the
        /// record reports "expired"; a non-success code returns false.
        /// </summary>
        public bool CheckInvalidTransaction(string _reference)
        {
            if (string.IsNullOrEmpty(_reference))
                return false;
            MixedQueryRequest request = new MixedQueryRequest();
            request.recordNo = _reference;
            MixedQueryResponse response = YuanClient.execute<MixedQueryResponse>(request);
            if (response.retCode == "000100")
            {
                JObject resultJson = response.result;
                // The status comparison is exact and case-sensitive. A missing recordStatus key
                // counts as not expired.
                if (resultJson["recordStatus"] != null && resultJson["recordStatus"].ToString() == "expired")
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
            // Reached when the query succeeds but the status is anything other than "expired".
            return false;
        }

        public object Pay(decimal amount, JObject param = null)
        {
            // This provider has no direct payment. A call through ThirdPartyPayment.Pay gets this
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }

}
