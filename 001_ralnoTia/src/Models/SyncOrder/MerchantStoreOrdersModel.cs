/*
 * Root of a synced order. Header fields cover merchant, store, station, platform, ticket, payment,
 * status, totals, and check-in, check-out and order dates. Single objects hold the address, table,
 * tips, gratuity and operator. Lists hold order types, fees, cdp entries, taxes, discounts and
 * items, and the items nest additionals and addons. Every nested member has no initializer and
 * stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace ralnoTia.Models.SyncOrder
{
    public class MerchantStoreOrdersModel
    {
        public string Id { get; set; }
        public string MerchantId { get; set; }
        public string RefId { get; set; }
        public string OrderNote { get; set; }
        public sbyte Payment { get; set; }
        public string Station { get; set; }
        public string Platform { get; set; }
        public sbyte Status { get; set; }
        public string StoreId { get; set; }
        /// <summary>
        /// Subtotal and Total are kept as given, and nothing here sums Items, Fees, Taxes or
        /// Discounts into them.
        /// </summary>
        public decimal Subtotal { get; set; }
        public string TableId { get; set; }
        public string Ticket { get; set; }
        public decimal Total { get; set; }
        public DateTime? CheckIn { get; set; }
        public DateTime? CheckOut { get; set; }
        public DateTime? OrderDate { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public MerchantStoreOrderAddressModel Address { get; set; }
        public MerchantStoreOrderTablesModel Table { get; set; }
        public MerchantStoreOrderTipsModel Tips { get; set; }
        public MerchantStoreOrderGratuityModel Gratuity { get; set; }
        public MerchantStoreOrderOperatorsModel Operator { get; set; }
        public List<MerchantStoreOrderTypesModel> OrderTypes { get; set; }
        public List<MerchantStoreOrderFeesModel> Fees { get; set; }
        public List<MerchantStoreOrderCdpModel> Cdp { get; set; }
        public List<MerchantStoreOrderTaxesModel> Taxes { get; set; }
        public List<MerchantStoreOrderDiscountsModel> Discounts { get; set; }
        public List<MerchantStoreOrderItemsModel> Items { get; set; }
    }
}
