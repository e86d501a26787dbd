/*
 * Holds one order address as strings, including customer id, customer name and phone number; both
 * timestamps are nullable, so either may be missing.
 */
using System;

namespace ralnoTia.Models.SyncOrder
{
    public class MerchantStoreOrderAddressModel
    {
        public string Id { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string CustomerId { get; set; }

        public string CustomerName { get; set; }

        public string Optional { get; set; }

        public string States { get; set; }

        public string Zipcode { get; set; }

        public string Street { get; set; }

        public string PhoneNumber { get; set; }

        public DateTime? CreatedAt { get; set; }

        public DateTime? UpdatedAt { get; set; }
    }
}
