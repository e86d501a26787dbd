/*
 * Picks a payment provider by name and forwards every interface call to it unchanged. The
 * constructor stores the parameters, builds either a YuansferPay or a LivenPay from them, and
 * keeps it in PaymentObj. Every later call goes through that one object.
 */
using Newtonsoft.Json.Linq;

namespace ThirdPartyPayments
{
    public class ThirdPartyPayment : IThirdPartyPay
    {
        public IThirdPartyPay PaymentObj { get; set; }
        public JObject Params { get; set; }

        /// <summary>
        /// The match on classObj is exact and case-sensitive. Any other name leaves PaymentObj
        /// null, so every forwarding method below then throws a NullReferenceException.
        /// </summary>
        public ThirdPartyPayment(string classObj, JObject _Params) 
        {
            Params = _Params;
            if (classObj == "YuansferPay")
            {
                // The whole parameter object is passed to the provider's constructor, which reads
                // its own keys from it.
                IThirdPartyPay Obj = new YuansferPay(Params);
                PaymentObj = Obj;
            }
            if (classObj == "LivenPay")
            {
                IThirdPartyPay Obj = new LivenPay(Params);
                PaymentObj = Obj;
            }

        }

        public void GetQRCode(uint orderNo,uint paymentId, decimal amount)
        {
            PaymentObj.GetQRCode(orderNo, paymentId , amount);
        }

        public string GetQRCodeURL()
        {
            return PaymentObj.GetQRCodeURL();
        }

        public string GetReferenceId()
        {
            return PaymentObj.GetReferenceId();
        }

        public string GetResult(object param = null)
        {
            return PaymentObj.GetResult(param);
        }

        public string Response()
        {
            return PaymentObj.Response();
        }

        public bool TransactionQuery(string _reference)
        {
            return PaymentObj.TransactionQuery(_reference);
        }

        public bool TransactionVoid(string _reference)
        {
            return PaymentObj.TransactionVoid(_reference);
        }

        public string GetTips()
        {
            return PaymentObj.GetTips();
        }

        public string GetSaleAmount()
        {
            return PaymentObj.GetSaleAmount();
        }

        public bool CheckInvalidTransaction(string _reference)
        {
            return PaymentObj.CheckInvalidTransaction(_reference);
        }

        public object Pay(decimal amount, JObject param = null)
        {
            return PaymentObj.Pay(amount , param);
        }
    }
}
