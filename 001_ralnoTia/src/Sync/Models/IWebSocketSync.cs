/*
 * Defines the JSON shapes sent to the cloud API for customer and transaction sync, plus the
 * response envelope returned when a transaction is registered. Newtonsoft JsonProperty attributes
 * fix the camelCase wire names independently of the C# property names. The types carry no logic:
 * callers set their values, and responses are read back by deserialization.
 */
using System;
using Newtonsoft.Json;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Entity.Sync;

namespace ralnoTia.Sync.Models
{
    /// <summary>
    /// Model for syncing loyalty customers to cloud
    /// </summary>
    public class CloudLoyaltyCustomerModel
    {
        /// <summary>
        /// Must stay a string, because BaseSyncService.CreateDeleteCloudModel assigns the record's
        /// string EntityId here by reflection, and SetValue would throw for any other property
        /// type.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
        
        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }
        
        [JsonProperty("externalId")]
        public string ExternalId { get; set; }
        
        [JsonProperty("tierId")]
        public string TierId { get; set; }
        
        [JsonProperty("storeId")]
        public string StoreId { get; set; }
        
        [JsonProperty("firstName")]
        public string FirstName { get; set; }
        
        [JsonProperty("lastName")]
        public string LastName { get; set; }
        
        [JsonProperty("email")]
        public string Email { get; set; }
        
        [JsonProperty("phone")]
        public string Phone { get; set; }
        
        /// <summary>
        /// Nullable, so an unknown birth date is sent as JSON null rather than DateTime.MinValue.
        /// </summary>
        [JsonProperty("birthDate")]
        public DateTime? BirthDate { get; set; }
        
        [JsonProperty("address")]
        public string Address { get; set; }
        
        [JsonProperty("city")]
        public string City { get; set; }
        
        [JsonProperty("state")]
        public string State { get; set; }
        
        [JsonProperty("zipCode")]
        public string ZipCode { get; set; }
        
        [JsonProperty("notes")]
        public string Notes { get; set; }
        
        [JsonProperty("joinDate")]
        public DateTime? JoinDate { get; set; }
        
        [JsonProperty("lastActivityDate")]
        public DateTime? LastActivityDate { get; set; }
        
        /// <summary>
        /// A plain int, so an unset balance is serialized as 0, not null.
        /// </summary>
        [JsonProperty("pointsBalance")]
        public int PointsBalance { get; set; }
        
        [JsonProperty("lifetimePoints")]
        public int LifetimePoints { get; set; }
        
        [JsonProperty("tierName")]
        public string TierName { get; set; }
        
        /// <summary>
        /// Defaults to 1, so the field is sent as 1 unless a caller sets it.
        /// </summary>
        [JsonProperty("status")]
        public int Status { get; set; } = 1;
    }
    
    /// <summary>
    /// Model for syncing loyalty transactions to cloud
    /// </summary>
    public class CloudLoyaltyTransactionModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        
        [JsonProperty("customerId")]
        public string CustomerId { get; set; }
        
        [JsonProperty("accountId")]
        public string AccountId { get; set; }
        
        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }
        
        [JsonProperty("storeId")]
        public string StoreId { get; set; }
        
        /// <summary>
        /// Non-nullable, so an unset value is serialized as DateTime.MinValue rather than null.
        /// </summary>
        [JsonProperty("transactionDate")]
        public DateTime TransactionDate { get; set; }
        
        [JsonProperty("type")]
        public int Type { get; set; }
        
        [JsonProperty("points")]
        public int Points { get; set; }
        
        /// <summary>
        /// A decimal keeps the amount exact, and Newtonsoft writes it as a JSON number.
        /// </summary>
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        
        [JsonProperty("orderId")]
        public string OrderId { get; set; }
        
        [JsonProperty("paymentId")]
        public string PaymentId { get; set; }
        
        [JsonProperty("description")]
        public string Description { get; set; }
        
        [JsonProperty("ruleId")]
        public string RuleId { get; set; }
        
        [JsonProperty("rewardId")]
        public string RewardId { get; set; }
        
        /// <summary>
        /// CreateDeleteCloudModel copies the record's CloudId into this property by reflection.
        /// CloudLoyaltyCustomerModel has no CloudId, so that copy is skipped for customers.
        /// </summary>
        [JsonProperty("cloudId")]
        public string CloudId { get; set; }
        
        /// <summary>
        /// Same default of 1 as the customer model.
        /// </summary>
        [JsonProperty("status")]
        public int Status { get; set; } = 1;
    }
    
    /// <summary>
    /// Response model from cloud API for transaction registration
    /// </summary>
    public class CloudLoyaltyTransactionResponse
    {
        /// <summary>
        /// Code is a string, so compare it as text rather than as a number.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }
        
        [JsonProperty("code")]
        public string Code { get; set; }
        
        /// <summary>
        /// Newtonsoft leaves this null when the response has no data member, so check it before
        /// reading the id or balances.
        /// </summary>
        [JsonProperty("data")]
        public CloudLoyaltyTransactionResponseData Data { get; set; }
    }
    
    /// <summary>
    /// Response data model from cloud API for transaction registration
    /// </summary>
    public class CloudLoyaltyTransactionResponseData
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        
        /// <summary>
        /// These are the balances the API reports after the transaction; they stay 0 when absent
        /// from the response.
        /// </summary>
        [JsonProperty("pointsBalance")]
        public int PointsBalance { get; set; }
        
        [JsonProperty("lifetimePoints")]
        public int LifetimePoints { get; set; }
    }
}
