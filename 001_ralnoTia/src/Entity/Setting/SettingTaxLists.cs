/*
 * Maps setting_tax_lists, one named tax per row with its rate, scope text, sort position,
 * inclusion flag and status.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
namespace ralnoTia.Entity.Setting
{
	[JsonObject(MemberSerialization.OptIn)]
	[Table(Name = "setting_tax_lists")]
	public partial class SettingTaxLists
	{
		/// <summary>
		/// No DbType is given, so FreeSql chooses the column type for uint.
		/// </summary>
		[JsonProperty]
		[Column(Name = "id", IsPrimary = true, IsIdentity = true)]
		public uint Id { get; set; }

		[JsonProperty]
		[Column(Name = "name", DbType = "varchar(45)")]
		public string Name { get; set; }

		/// <summary>
		/// Rate is stored as varchar(45), so any tax calculation must parse it and handle empty or
		/// non-numeric text.
		/// </summary>
		[JsonProperty]
		[Column(Name = "rate", DbType = "varchar(45)")]
		public string Rate { get; set; }

		[JsonProperty]
		[Column(Name = "scope", DbType = "varchar(145)")]
		public string Scope { get; set; }

		[JsonProperty]
		[Column(Name = "sort")]
		public uint? Sort { get; set; }

		/// <summary>
		/// TaxInclude and Status are nullable tinyints, so readers must treat null as a case of its
		/// own beside the stored numbers.
		/// </summary>
		[JsonProperty]
		[Column(Name = "tax_include")]
		public sbyte? TaxInclude { get; set; }

		[JsonProperty]
		[Column(Name = "status")]
		public sbyte? Status { get; set; }


		[JsonProperty]
		[Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
		public DateTime? CreatedAt { get; set; }

		[JsonProperty]
		[Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
		public DateTime? UpdatedAt { get; set; }

	}

}
