namespace Payment.Models
{
    /// <summary>Where the card terminal is, copied from SettingTerminalLists.</summary>
    public class TerminalConfigModel
    {
        public string Ip { get; set; }
        public string Port { get; set; }
        /// <summary>TCP, HTTP, ... (upper case).</summary>
        public string CommunicationType { get; set; }
        public string TimeOut { get; set; }
        public string Manufacturer { get; set; }
        /// <summary>1: the terminal captures a signature, saved under PaymentModel.SigSavePath.</summary>
        public sbyte? PinpadSignature { get; set; }
        public sbyte? PinpadTipAdjustment { get; set; }
    }

    /// <summary>One terminal transaction. Amount is in dollars ("12.50"), TipAmt in cents ("150").</summary>
    public class PaymentModel
    {
        public TerminalConfigModel config { get; set; }
        public string Amount { get; set; }
        public string TipAmt { get; set; }
        /// <summary>A PaxEnums.EdcType name.</summary>
        public string EdcType { get; set; }
        /// <summary>A PaxEnums.TransType name.</summary>
        public string TransType { get; set; }
        public string ECRRefNum { get; set; }
        /// <summary>The terminal's RefNum of the transaction a return or tip adjust refers to.</summary>
        public string OrigRefNum { get; set; }
        /// <summary>PAX XML extras for the request (&lt;TipRequest&gt;1&lt;/TipRequest&gt;, ...).</summary>
        public string ExtData { get; set; }
        public string SigSavePath { get; set; }
    }

    /// <summary>The terminal's answer; amounts in cents (PaxHelper.commaAmount turns them into dollars).</summary>
    public class ResponseData
    {
        public string AuthCode { get; set; }
        public string RefNum { get; set; }
        public string CardType { get; set; }
        public string BogusAccountNum { get; set; }
        public string RequestedAmount { get; set; }
        public string ApprovedAmount { get; set; }
        /// <summary>PAX XML extras of the answer (&lt;TipAmount&gt;, ...).</summary>
        public string ExtData { get; set; }
        /// <summary>File name of the saved signature, under PaymentModel.SigSavePath.</summary>
        public string SigFileName { get; set; }
    }

    /// <summary>A transaction's result ("1" = approved) plus the context the routes record with it.</summary>
    public class PaymentResponseModel
    {
        public string ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
        public ResponseData ResponseData { get; set; } = new ResponseData();
        public uint Id { get; set; }
        public uint PaymentId { get; set; }
        public uint OrderId { get; set; }
        public int StationId { get; set; }
        public int TerminalId { get; set; }
        public uint OperatorId { get; set; }
        public decimal Tips { get; set; }
        public decimal Total { get; set; }
        public string Notes { get; set; }
        /// <summary>The record a route stored for this transaction.</summary>
        public object ResponseModel { get; set; }
    }

    /// <summary>What the terminal reports about an earlier transaction (CheckPayment).</summary>
    public class TransactionReportModel
    {
        public string ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
        public string AuthCode { get; set; }
        public string RefNum { get; set; }
        public string CardType { get; set; }
        public string BogusAccountNum { get; set; }
        public string ApprovedAmount { get; set; }
        public string ExtData { get; set; }
    }

    public class BatchResponseModel
    {
        /// <summary>"1" = batch closed.</summary>
        public string ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
        public uint BatchId { get; set; }
        public uint TerminalId { get; set; }
    }
}
