/*
 * Calls a Liven REST API. A constructor picks the staging or production base URL from a test-mode
 * flag. GetResult sends a GET to coupon/pay, and Pay posts an amount to coupon/pay/update/{nonce}.
 * Both send the same branch and passcode headers, run the request on a task, block on it and
 * return the response body as a string. The other interface members return false or return fields
 * that this class does not assign.
 */
using Cuture.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ThirdPartyPayments
{

    public class LivenPay : IThirdPartyPay
    {
        public string BranchId { get; set; }
        public string Passcode { get; set; }
        public string Token { get; set; }
        public string ApiUrl { get; set; }
        public string Notes { get; set; }
        public string Description { get; set; }
        public string ReturnURl { get; set; }
        public JObject Params { get; set; }
        public string ReferenceId { get; set; }
        public string QRCodeURL { get; set; }
        public string ResponseResult { get; set; }
        public string SaleAmount { get; set; } = "0";
        public string Tax { get; set; } = "";
        public string Tips { get; set; } = "";
        public string NeedTip { get; set; } = "false";
        public bool TestMode { get; set; } = false;



        /// <summary>
        /// Each of branchId, passcode and testMode must be present in Params. A missing key makes
        /// the indexer return null, and the ToString call then throws. An empty testMode means
        /// false. Any other testMode value goes to Boolean.Parse, which accepts only "true" or
        /// "false" in any letter case and throws otherwise.
        /// </summary>
        public LivenPay(JObject Params)
        {
            this.Params = Params;
            BranchId = Params["branchId"].ToString();
            Passcode = Params["passcode"].ToString();
            TestMode = string.IsNullOrEmpty(Params["testMode"].ToString()) ? false : Boolean.Parse(Params["testMode"].ToString());
            if (TestMode)
            {
                ApiUrl = "https://api.staging.liven.com.au/v3/";
            }
            else
            {
                ApiUrl = "https://api.liven.com.au/v3/";
            }
            // The provider's parameters may point the client at another address (this machine, in a run here).
            ApiUrl = Params["apiUrl"]?.ToString() ?? ApiUrl;
        }

        /// <summary>
        /// Picks the base URL the same way, but there is no apiUrl override, and Params stays null.
        /// </summary>
        public LivenPay(string branchId, string passcode, bool testMode = false)
        {


            this.BranchId = branchId;
            this.Passcode = passcode;
            this.TestMode = testMode;
            if (TestMode)
            {
                ApiUrl = "https://api.staging.liven.com.au/v3/";
            }
            else
            {
                ApiUrl = "https://api.liven.com.au/v3/";
            }
        }

        /// <summary>
        /// The orderNo argument is not read. The request runs on a task, and t.Result blocks the
        /// caller until it finishes. The method returns the Data of the result.
        /// </summary>
        public string GetResult(object orderNo = null)
        {

            var t = Task.Factory.StartNew(() =>
            {

                string url = ApiUrl + "coupon/pay";

                //用 Cuture.Http 最方便
                var request = url.CreateHttpRequest();
                request.Method = HttpMethod.Get;
                // Every request in this class sends these three headers; Pay repeats them.
                request.Headers.Add("Sec-Origin", "POS");
                request.Headers.Add("Sec-Branch", BranchId);
                request.Headers.Add("Sec-Passcode", Passcode);
                //以 string 形式返回
                return request.TryGetAsStringAsync().Result;

            });
            var result = t.Result;

            return result.Data;
        }

        public bool TransactionQuery(string _reference)
        {
            return false;
        }

        public bool TransactionVoid(string _reference)
        {
            return false;
        }
        public void GetQRCode(uint orderNo, uint paymentId, decimal amount)
        {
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

        public bool CheckInvalidTransaction(string _reference)
        {


            return false;
        }

        /// <summary>
        /// param must hold a "nonce" key. A null param or a missing key throws inside the task, and
        /// t.Result rethrows it wrapped in an AggregateException.
        /// </summary>
        public object Pay(decimal amount, JObject param = null)
        {


            var t = Task.Factory.StartNew(() =>
            {
                // This anonymous object has the single field amount, and it is sent as form
                // content below.
                var apiParams = new
                {
                    amount = amount
                };
                string nonce = param["nonce"].ToString();
                // The nonce is appended to the path. For example, nonce "abc" gives ApiUrl +
                // "coupon/pay/update/abc".
                string url = ApiUrl + "coupon/pay/update/" + nonce;

                //用 Cuture.Http 最方便
                var request = url.CreateHttpRequest();
                request.Method = HttpMethod.Post;
                request.Headers.Add("Sec-Origin", "POS");
                request.Headers.Add("Sec-Branch", BranchId);
                request.Headers.Add("Sec-Passcode", Passcode);

                request.WithFormContent(apiParams);

                //以 string 形式返回
                return request.TryGetAsStringAsync().Result;

            });
            var result = t.Result;

            return result.Data;
        }

    }

}
