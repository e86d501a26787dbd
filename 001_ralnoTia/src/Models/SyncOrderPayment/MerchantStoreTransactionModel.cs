/*
 * A payment transaction synced for an order. It holds amounts, card and terminal details, tender
 * codes, operator, shift and station, status, timestamps and one nested Tips record. Most amounts
 * are decimal?, so an unset value reads as null, while Sdp is a plain decimal and reads as 0.
 */
using System;

namespace ralnoTia.Models.SyncOrderPayment
{
    public class MerchantStoreTransactionModel
    {
        public string Id { get; set; }
        public string RefId { get; set; }
        public decimal? Amount { get; set; }
        public decimal? ApproveAmount { get; set; }
        public string AuthCode { get; set; }
        public string BatchId { get; set; }
        public string CardHolder { get; set; }
        public string CardNum { get; set; }
        public string CardTag { get; set; }
        public string CardType { get; set; }
        public decimal? Cdp { get; set; }
        public decimal? Change { get; set; }
        public string EbtType { get; set; }
        public string EcrRefNum { get; set; }
        public string EdcType { get; set; }
        public string EntryMode { get; set; }
        public sbyte? IsArchive { get; set; }
        public string MerchantId { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// OperatorId is an int here, while OrderId, StationId and the other ids are strings, so
        /// joins across them need a conversion.
        /// </summary>
        public int OperatorId { get; set; }
        public string OperatorName { get; set; }
        public string OrderId { get; set; }
        public string OrigRefNum { get; set; }
        public decimal Sdp { get; set; }
        public string ShiftId { get; set; }
        public string Signature { get; set; }
        public string SignatureId { get; set; }
        public string StationId { get; set; }
        public sbyte Status { get; set; }
        public string StoreId { get; set; }
        public string TenderName { get; set; }
        /// <summary>
        /// TenderType and TerminalTenderType are short?, while TenderTypeExtend is a non-nullable
        /// int that defaults to 0.
        /// </summary>
        public short? TenderType { get; set; }
        public int TenderTypeExtend { get; set; }
        public string TerminalId { get; set; }
        public string TerminalName { get; set; }
        public short? TerminalTenderType { get; set; }
        public sbyte? TransType { get; set; }
        /// <summary>
        /// CreatedAt is non-nullable, so an unset value is DateTime.MinValue rather than null.
        /// UpdatedAt can be null.
        /// </summary>
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public MerchantStoreTransactionTipModel Tips { get; set; }

    }
}
