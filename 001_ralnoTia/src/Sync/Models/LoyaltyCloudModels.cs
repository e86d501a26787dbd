/*
 * Defines the JSON shapes sent to the cloud loyalty endpoints for earning rules, rewards and
 * customer accounts. Every property carries an explicit camelCase JSON name through JsonProperty.
 * On all three models, the id, merchant and store identifiers are strings.
 */
using System;
using Newtonsoft.Json;

namespace ralnoTia.Sync.Models
{
    /// <summary>
    /// Loyalty earning rule sent to {cloud_base_url}/loyalty/rule, e.g. CalculationExpression
    /// "perdollar(2)".
    /// </summary>
    public class CloudLoyaltyRuleModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }
        [JsonProperty("storeId")]
        public string StoreId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        /// <summary>
        /// Trigger and Scope are plain ints with no enum; this file gives their values no meaning.
        /// </summary>
        [JsonProperty("trigger")]
        public int Trigger { get; set; }
        [JsonProperty("scope")]
        public int Scope { get; set; }
        /// <summary>
        /// Both expressions travel as text and are not parsed or checked here.
        /// </summary>
        [JsonProperty("conditionExpression")]
        public string ConditionExpression { get; set; }
        [JsonProperty("calculationExpression")]
        public string CalculationExpression { get; set; }
        [JsonProperty("isActive")]
        public bool IsActive { get; set; }
        /// <summary>
        /// Priority and Stackable are sent as given; nothing in this model orders or combines
        /// rules.
        /// </summary>
        [JsonProperty("priority")]
        public int Priority { get; set; }
        [JsonProperty("stackable")]
        public bool Stackable { get; set; }
    }

    /// <summary>
    /// Loyalty reward sent to {cloud_base_url}/loyalty/reward; Type 3 is a points-to-credit
    /// redemption.
    /// </summary>
    public class CloudLoyaltyRewardModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }
        [JsonProperty("storeId")]
        public string StoreId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("type")]
        public int Type { get; set; }
        /// <summary>
        /// PointCost is a whole number, while CreditAmount is a decimal.
        /// </summary>
        [JsonProperty("pointCost")]
        public int PointCost { get; set; }
        [JsonProperty("creditAmount")]
        public decimal CreditAmount { get; set; }
        [JsonProperty("status")]
        public int Status { get; set; }
        /// <summary>
        /// Unset start or end dates are written as JSON null under Newtonsoft's default settings.
        /// </summary>
        [JsonProperty("startDate")]
        public DateTime? StartDate { get; set; }
        [JsonProperty("endDate")]
        public DateTime? EndDate { get; set; }
        /// <summary>0 means no limit.</summary>
        [JsonProperty("maxRedemptionsPerCustomer")]
        public int MaxRedemptionsPerCustomer { get; set; }
    }

    /// <summary>
    /// Loyalty account sent to {cloud_base_url}/loyalty/account, which creates the customer with it.
    /// </summary>
    public class CloudLoyaltyAccountModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }
        [JsonProperty("storeId")]
        public string StoreId { get; set; }
        /// <summary>
        /// The customer details are flat fields on the account itself, not a nested customer
        /// object.
        /// </summary>
        [JsonProperty("customerFirstName")]
        public string CustomerFirstName { get; set; }
        [JsonProperty("customerLastName")]
        public string CustomerLastName { get; set; }
        [JsonProperty("customerEmail")]
        public string CustomerEmail { get; set; }
        [JsonProperty("customerPhone")]
        public string CustomerPhone { get; set; }
        /// <summary>
        /// CustomerBirthDate is nullable, so an account without a birth date sends null.
        /// </summary>
        [JsonProperty("customerBirthDate")]
        public DateTime? CustomerBirthDate { get; set; }
        [JsonProperty("customerExternalId")]
        public string CustomerExternalId { get; set; }
        /// <summary>
        /// PointsBalance and LifetimePoints are separate ints; nothing in this model keeps them in
        /// step.
        /// </summary>
        [JsonProperty("pointsBalance")]
        public int PointsBalance { get; set; }
        [JsonProperty("lifetimePoints")]
        public int LifetimePoints { get; set; }
        [JsonProperty("status")]
        public int Status { get; set; }
    }
}
