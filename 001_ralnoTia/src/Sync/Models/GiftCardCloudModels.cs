/*
 * Defines the JSON shapes used to exchange gift cards and their history with the cloud. Each
 * property is bound to a camelCase JSON name through JsonProperty. Renaming a C# property leaves
 * the wire format unchanged, but editing an attribute string changes it.
 */
using System;
using Newtonsoft.Json;

namespace ralnoTia.Sync.Models
{
    /// <summary>
    /// Gift card exchanged with {cloud_base_url}/giftcards, both sent and read back.
    /// </summary>
    public class GiftCardCloudModel
    {
        /// <summary>Local id when sent; the cloud's id when read from the cloud.</summary>
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("cardNumber")]
        public string CardNumber { get; set; }
        [JsonProperty("balance")]
        public decimal Balance { get; set; }
        /// <summary>
        /// BalanceLimit holds whole numbers only, unlike the decimal Balance.
        /// </summary>
        [JsonProperty("balanceLimit")]
        public int BalanceLimit { get; set; }
        [JsonProperty("isReloadable")]
        public bool IsReloadable { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }
        [JsonProperty("pin")]
        public string Pin { get; set; }
        [JsonProperty("status")]
        public int Status { get; set; }
        [JsonProperty("type")]
        public int Type { get; set; }
        [JsonProperty("isIssued")]
        public bool IsIssued { get; set; }
        /// <summary>
        /// The nullable dates are written as JSON null when unset under Newtonsoft's default
        /// settings, and a missing value reads back as null.
        /// </summary>
        [JsonProperty("issueDate")]
        public DateTime? IssueDate { get; set; }
        [JsonProperty("expiryDate")]
        public DateTime? ExpiryDate { get; set; }
        [JsonProperty("updatedAt")]
        public DateTime? UpdatedAt { get; set; }
        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }
        [JsonProperty("storeId")]
        public string StoreId { get; set; }
        /// <summary>
        /// CloudId sits beside Id, so one model can carry both the local and the cloud identifier
        /// at once.
        /// </summary>
        [JsonProperty("cloudId")]
        public string CloudId { get; set; }
    }

    /// <summary>
    /// The name the gift card reads from the cloud use; the same shape as GiftCardCloudModel.
    /// </summary>
    public class CloudGiftCardModel : GiftCardCloudModel
    {
    }

    /// <summary>
    /// Gift card history line sent to {cloud_base_url}/GiftCards/{GiftCardId}/Transactions.
    /// </summary>
    public class GiftCardTransactionCloudModel
    {
        /// <summary>
        /// Id and CloudId are kept apart here in the same way as on the card model.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
        /// <summary>The card's cloud id.</summary>
        [JsonProperty("giftCardId")]
        public string GiftCardId { get; set; }
        /// <summary>
        /// TransactionDate is not nullable, so an unset value is sent as the DateTime default.
        /// </summary>
        [JsonProperty("transactionDate")]
        public DateTime TransactionDate { get; set; }
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        [JsonProperty("purchasePrice")]
        public decimal PurchasePrice { get; set; }
        [JsonProperty("type")]
        public int Type { get; set; }
        /// <summary>
        /// OrderId and PaymentId are strings, so numeric local ids must be converted before
        /// sending.
        /// </summary>
        [JsonProperty("orderId")]
        public string OrderId { get; set; }
        [JsonProperty("paymentId")]
        public string PaymentId { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }
        [JsonProperty("storeId")]
        public string StoreId { get; set; }
        [JsonProperty("cloudId")]
        public string CloudId { get; set; }
    }
}
