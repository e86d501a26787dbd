using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Payment.Common.Pax;
using Payment.Models;
using PaxTerminal;
using ralnoTia.Common;

namespace Payment
{
    /// <summary>
    /// Card-terminal facade: hands out the terminal of the given manufacturer for one PaymentModel.
    /// Only "PAX" is known (the routes record results for "PAX" only).
    /// </summary>
    public class TerminalPayment
    {
        private readonly PaymentModel payment;
        private readonly string manufacturer;

        /// <summary><paramref name="model"/> (the terminal model) does not change how a PAX terminal is driven.</summary>
        public TerminalPayment(PaymentModel payment, string manufacturer, string model)
        {
            this.payment = payment;
            this.manufacturer = manufacturer;
        }

        /// <summary>
        /// The terminal for "payment" (MakePayment, GetTerminalInfo, GetTerminalMID), "batch" (CloseBatch)
        /// or "report" (CheckPayment). Null means payment is disabled: no supported manufacturer, no
        /// terminal settings, or an unknown kind.
        /// </summary>
        public dynamic getTerminal(string kind)
        {
            if (manufacturer != "PAX" || payment?.config == null) return null;
            return kind == "payment" || kind == "batch" || kind == "report" ? new PaxDevice(payment) : null;
        }
    }
}

namespace Payment.Enum.Pax
{
    /// <summary>PAX names, sent as <c>value.ToString("G").Replace('_', ' ')</c>.</summary>
    public static class PaxEnums
    {
        public enum EdcType { ALL, CREDIT, Credit }

        public enum TransType { SALE, RETURN, TIPADJUST }
    }
}

namespace Payment.Common.Pax
{
    public static class PaxHelper
    {
        /// <summary>A terminal amount in cents ("1250") as dollars (12.50); an amount already written with a
        /// decimal point ("3.00") stays as it is; empty or unreadable gives 0.</summary>
        public static decimal commaAmount(string cents) =>
            decimal.TryParse(cents, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal v) ? (cents.Contains('.') ? v : v / 100) : 0;

        /// <summary>The text of the first &lt;tag&gt; in the terminal's XML extras, or "".</summary>
        public static string findXMl(string tag, string xml)
        {
            Match m = Regex.Match(xml ?? "", $"<{Regex.Escape(tag)}>(.*?)</{Regex.Escape(tag)}>", RegexOptions.Singleline);
            return m.Success ? m.Groups[1].Value : "";
        }
    }

    /// <summary>
    /// A PAX terminal reached at config Ip:Port over CommunicationType. Calls block until the
    /// terminal answers (its stand-in answers at once).
    /// </summary>
    public class PaxDevice
    {
        private readonly PaymentModel payment;

        public PaxDevice(PaymentModel payment) { this.payment = payment; }

        public PaymentResponseModel MakePayment() => MakePayment(payment);

        /// <summary>Runs the model's TransType for Amount (dollars, sent in cents) plus TipAmt (cents).</summary>
        public PaymentResponseModel MakePayment(PaymentModel request)
        {
            PaxTransaction t = PaxTerminalStandIn.DoTransaction(Connection(request), new PaxTransaction
            {
                TransType = request.TransType, EdcType = request.EdcType, Amount = Cents(request.Amount), TipAmt = request.TipAmt,
                ECRRefNum = request.ECRRefNum, OrigRefNum = request.OrigRefNum, ExtData = request.ExtData,
            });
            var response = new PaymentResponseModel
            {
                ResponseCode = t.ResultCode == PaxTerminalStandIn.Approved ? "1" : "0",
                ResponseMessage = t.ResultTxt,
                ResponseData = new ResponseData
                {
                    AuthCode = t.AuthCode, RefNum = t.RefNum, CardType = t.CardType, BogusAccountNum = t.BogusAccountNum,
                    RequestedAmount = t.RequestedAmount, ApprovedAmount = t.ApprovedAmount, ExtData = t.ExtDataOut,
                },
            };
            if (t.SigData != null && request.config.PinpadSignature == 1 && !string.IsNullOrEmpty(request.SigSavePath))
            {
                Directory.CreateDirectory(request.SigSavePath);
                response.ResponseData.SigFileName = $"{t.RefNum}.sig";
                File.WriteAllText(Path.Combine(request.SigSavePath, response.ResponseData.SigFileName), t.SigData);
            }
            return response;
        }

        public object GetTerminalInfo() => PaxTerminalStandIn.Initialize(Connection(payment));

        /// <summary>"1-" + the terminal's MID encrypted with Encrypt.StringEncrypt, or "0-" when it gives none.</summary>
        public string GetTerminalMID()
        {
            string mid = PaxTerminalStandIn.Mid;
            return string.IsNullOrEmpty(mid) ? "0-" : "1-" + Encrypt.StringEncrypt(mid);
        }

        /// <summary>The terminal's record of this model's ECRRefNum, or null when it has none.</summary>
        public TransactionReportModel CheckPayment(PaymentResponseModel response)
        {
            PaxTransaction t = PaxTerminalStandIn.Report(Connection(payment), payment.ECRRefNum);
            return t == null ? null : new TransactionReportModel
            {
                ResponseCode = t.ResultCode == PaxTerminalStandIn.Approved ? "1" : "0", ResponseMessage = t.ResultTxt, AuthCode = t.AuthCode,
                RefNum = t.RefNum, CardType = t.CardType, BogusAccountNum = t.BogusAccountNum, ApprovedAmount = t.ApprovedAmount, ExtData = t.ExtDataOut,
            };
        }

        public BatchResponseModel CloseBatch()
        {
            PaxBatchResult r = PaxTerminalStandIn.CloseBatch(Connection(payment));
            return new BatchResponseModel { ResponseCode = r.ResultCode == PaxTerminalStandIn.Approved ? "1" : "0", ResponseMessage = r.ResultTxt };
        }

        private static PaxConnection Connection(PaymentModel m) =>
            new PaxConnection { Ip = m.config.Ip, Port = m.config.Port, CommunicationType = m.config.CommunicationType, TimeOut = m.config.TimeOut };

        /// <summary>Dollars ("12.50") as the terminal's cents ("1250"); empty stays empty.</summary>
        private static string Cents(string dollars) =>
            decimal.TryParse(dollars, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal d) ? Math.Round(d * 100).ToString("F0", CultureInfo.InvariantCulture) : dollars;
    }
}
