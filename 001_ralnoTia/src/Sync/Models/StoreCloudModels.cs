/*
 * Defines the JSON shapes of store and system records posted to the cloud: clock-in/out rows,
 * closed card batches, delivery platforms, and one generic envelope for settings tables. Each
 * class is a property bag whose JsonProperty attributes pin the camelCase wire names, so renaming
 * a C# property leaves the JSON unchanged. SystemEntityCloudModel differs from the rest: instead
 * of one property per column, it carries the table's fields as a JSON string in CloudMetadata next
 * to bookkeeping fields such as version and sync status.
 */
using System;
using Newtonsoft.Json;

namespace ralnoTia.Sync.Models
{
    /// <summary>
    /// Clock-in/out record sent to {cloud_base_url}/Store/ClockInOut.
    /// </summary>
    public class ClockInOutCloudModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("cloudId")]
        public string CloudId { get; set; }
        [JsonProperty("clockIn")]
        public DateTime ClockIn { get; set; }
        /// <summary>
        /// ClockOut is nullable, so a shift that is clocked in but not yet out can be sent. ClockIn
        /// is required and becomes DateTime.MinValue if left unset.
        /// </summary>
        [JsonProperty("clockOut")]
        public DateTime? ClockOut { get; set; }
        [JsonProperty("operatorId")]
        public string OperatorId { get; set; }
        [JsonProperty("operatorName")]
        public string OperatorName { get; set; }
        /// <summary>
        /// An sbyte here, narrower than the int status of the order models, so it holds only -128
        /// to 127.
        /// </summary>
        [JsonProperty("status")]
        public sbyte Status { get; set; }
        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }
        [JsonProperty("updatedAt")]
        public DateTime UpdatedAt { get; set; }
        [JsonProperty("idempotencyKey")]
        public string IdempotencyKey { get; set; }
    }

    /// <summary>
    /// Closed card batch sent to {cloud_base_url}/Store/BatchHistory.
    /// </summary>
    public class BatchHistoryCloudModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        [JsonProperty("creditCard")]
        public decimal CreditCard { get; set; }
        [JsonProperty("tips")]
        public decimal Tips { get; set; }
        [JsonProperty("total")]
        public decimal Total { get; set; }
        /// <summary>
        /// A uint here, while the other models send operatorId as a string, so the same JSON key
        /// carries a number in this payload.
        /// </summary>
        [JsonProperty("operatorId")]
        public uint OperatorId { get; set; }
        [JsonProperty("operatorName")]
        public string OperatorName { get; set; }
        /// <summary>
        /// An int here but a uint in OrderCloudModel, so a negative station id can be sent only in
        /// this payload.
        /// </summary>
        [JsonProperty("stationId")]
        public int StationId { get; set; }
        [JsonProperty("terminalId")]
        public int TerminalId { get; set; }
        [JsonProperty("terminalName")]
        public string TerminalName { get; set; }
        /// <summary>Number of transactions in the batch.</summary>
        [JsonProperty("transaction")]
        public int Transaction { get; set; }
        /// <summary>
        /// Nullable, so a batch may go out without timestamps, unlike PlatformListsCloudModel,
        /// whose dates are required.
        /// </summary>
        [JsonProperty("createdAt")]
        public DateTime? CreatedAt { get; set; }
        [JsonProperty("updatedAt")]
        public DateTime? UpdatedAt { get; set; }
        [JsonProperty("cloudId")]
        public string CloudId { get; set; }
    }

    /// <summary>
    /// Delivery platform (PlatformLists row) sent to {cloud_base_url}/System/PlatformList.
    /// </summary>
    public class PlatformListsCloudModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// A bool, written as JSON true or false, never as 0 or 1.
        /// </summary>
        [JsonProperty("dutyFree")]
        public bool DutyFree { get; set; }
        [JsonProperty("notes")]
        public string Notes { get; set; }
        /// <summary>
        /// Plain DateTime values, so unset dates are sent as DateTime.MinValue rather than null.
        /// </summary>
        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }
        [JsonProperty("updatedAt")]
        public DateTime UpdatedAt { get; set; }
        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }
        [JsonProperty("storeId")]
        public string StoreId { get; set; }
        [JsonProperty("cloudId")]
        public string CloudId { get; set; }
    }

    /// <summary>
    /// One generic payload for the settings tables sent to {cloud_base_url}/System/SystemEntity;
    /// the table's own fields travel as JSON in CloudMetadata.
    /// </summary>
    public class SystemEntityCloudModel
    {
        /// <summary>Cloud id, or a "temp_" placeholder on a create without one.</summary>
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("cloudId")]
        public string CloudId { get; set; }
        [JsonProperty("entityType")]
        public string EntityType { get; set; }
        /// <summary>1 active, 0 deleted.</summary>
        [JsonProperty("status")]
        public int Status { get; set; }
        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }
        [JsonProperty("storeId")]
        public string StoreId { get; set; }
        /// <summary>
        /// The local row key as an int, so it holds keys of at most 2,147,483,647.
        /// </summary>
        [JsonProperty("localEntityId")]
        public int LocalEntityId { get; set; }
        [JsonProperty("version")]
        public int Version { get; set; }
        [JsonProperty("syncStatus")]
        public sbyte SyncStatus { get; set; }
        /// <summary>
        /// Not nullable, so a record that was never synced still carries a date, DateTime.MinValue,
        /// if left unset.
        /// </summary>
        [JsonProperty("lastSyncedAt")]
        public DateTime LastSyncedAt { get; set; }
        [JsonProperty("slugKey")]
        public string SlugKey { get; set; }
        /// <summary>
        /// A string, so Json.NET writes the table's JSON as an escaped string value, for example
        /// "{\"a\":1}", not as a nested object; the receiver must parse it a second time.
        /// </summary>
        [JsonProperty("cloudMetadata")]
        public string CloudMetadata { get; set; }
    }
}
