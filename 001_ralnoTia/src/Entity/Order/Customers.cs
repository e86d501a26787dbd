/*
 * Maps one row of the customers table to an object for FreeSql and for Newtonsoft JSON, holding a
 * customer's contact and location text plus a list of linked addresses. Because serialization is
 * opt-in, only members marked JsonProperty are written to JSON, and here that is every property.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ralnoTia.Entity.Order
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "customers")]
    public class Customers
    {
        /// <summary>
        /// Identity key that the database assigns on insert, so a new object can leave it at zero.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "id", IsPrimary = true, DbType = "int unsigned", IsIdentity = true)]
        public uint Id { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "city", DbType = "varchar(45)")]
        public string City { get; set; }

        /// <summary>
        /// Coordinates are kept as text of up to 45 characters, and nothing here parses or checks
        /// them as numbers.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "lat", DbType = "varchar(45)")]
        public string Lat { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "lng", DbType = "varchar(45)")]
        public string Lng { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "email", DbType = "varchar(145)")]
        public string Email { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "optional", DbType = "varchar(45)")]
        public string Optional { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "phone", DbType = "varchar(45)")]
        public string Phone { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "state", DbType = "varchar(45)")]
        public string State { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "street", DbType = "varchar(45)")]
        public string Street { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "zip", DbType = "varchar(45)")]
        public string Zip { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }

        /// <summary>
        /// FreeSql leaves both timestamps out of INSERT and UPDATE statements, so values set in
        /// code are not saved. They read DateTime.MinValue until the row is loaded back from the
        /// database.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime CreatedAt { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime UpdatedAt { get; set; }


        /// <summary>
        /// One-to-many link: FreeSql fills this with the CustomerAddress rows whose Pid equals this
        /// Id, and only when a query includes it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [Navigate("Pid")]
        public List<CustomerAddress> Address { get; set; }
    }

}
