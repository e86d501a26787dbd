/*
 * Declares what each payment provider exposes: starting a payment or QR code, reading back its
 * URL, reference, tips, amount and raw response, and querying, voiding or checking a transaction.
 */
using Newtonsoft.Json.Linq;

namespace ThirdPartyPayments
{
    public interface IThirdPartyPay
    {
        object Pay(decimal amount, JObject jObject = null);

        string GetResult(object param);

        string GetTips();

        string GetSaleAmount();

        bool TransactionQuery(string _reference);

        void GetQRCode(uint orderNo, uint paymentId, decimal amount);

        bool TransactionVoid(string _reference);

        string GetQRCodeURL();

        string GetReferenceId();

        string Response();

        bool CheckInvalidTransaction(string _reference);
    }
}
