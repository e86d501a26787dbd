/*
 * Maps one station row of setting_station_lists: caller id and pagination flags, cash drawer,
 * receipt and checklist printers, terminal, payment and checklist templates, sort order and grid
 * sizes. Several settings (payment method, dashboard, take order, order displayer) are kept as
 * varchar text, so their format rests with the code reading them. Two navigations, OptionList and
 * StationListsToMenuCategory, join child rows whose StationId equals this Id and are filled when a
 * query includes them; JSON output then nests them inside the station.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
namespace ralnoTia.Entity.Setting
{

	[JsonObject(MemberSerialization.OptIn)]
	[Table(Name = "setting_station_lists")]
	public partial class SettingStationLists
	{
		[JsonProperty]
		[Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
		public uint Id { get; set; }

		[JsonProperty]
		[Column(Name = "caller_id", DbType = "tinyint")]
		public sbyte? CallerId { get; set; }

		[JsonProperty]
		[Column(Name = "is_menu_pagination", DbType = "tinyint")]
		public sbyte? IsMenuPagination { get; set; }

		/// <summary>
		/// CashDrawer is a non-nullable uint, so a new station gets 0 unless set, while the
		/// printer, terminal and template references are nullable and may be left empty.
		/// </summary>
		[JsonProperty]
		[Column(Name = "cash_drawer", DbType = "int unsigned")]
		public uint CashDrawer { get; set; }

		[JsonProperty]
		[Column(Name = "name", DbType = "varchar(45)")]
		public string Name { get; set; }

		[JsonProperty]
		[Column(Name = "receipt_printer", DbType = "int unsigned")]
		public uint? ReceiptPrinter { get; set; }

		[JsonProperty]
		[Column(Name = "checklist_printer", DbType = "int unsigned")]
		public uint? ChecklistPrinter { get; set; }

		[JsonProperty]
		[Column(Name = "serial_number", DbType = "varchar(145)")]
		public string SerialNumber { get; set; }

		[JsonProperty]
		[Column(Name = "payment_method", DbType = "varchar(245)")]
		public string PaymentMethod { get; set; }


		[JsonProperty]
		[Column(Name = "dashboard", DbType = "varchar(245)")]
		public string Dashboard { get; set; }



		/// <summary>
		/// Starts at 0 on a new object, so an insert writes 0 rather than null unless another value
		/// is set; rows read back take the stored value, including null.
		/// </summary>
		[JsonProperty]
		[Column(Name = "is_master", DbType = "tinyint")]
		public sbyte? IsMaster { get; set; } = 0;

		[JsonProperty]
		[Column(Name = "takeorder", DbType = "varchar(245)")]
		public string TakeOrder { get; set; }

		[JsonProperty]
		[Column(Name = "order_displayer", DbType = "varchar(245)")]
		public string OrderDisplayer { get; set; }



        [JsonProperty]
		[Column(Name = "terminal", DbType = "int unsigned")]
		public uint? Terminal { get; set; }


        /// <summary>
        /// No DbType is given, so the column type follows FreeSql's default mapping for uint?.
        /// </summary>
        [JsonProperty]
        [Column(Name = "payment_template")]
        public uint? PaymentTemplate { get; set; }

        [JsonProperty]
        [Column(Name = "checklist_template")]
        public uint? ChecklistTemplate { get; set; }


        [JsonProperty]
		[Column(Name = "sort")]
		public uint? Sort { get; set; }


		/// <summary>
		/// The four grid sizes each start at 5, so a new SettingStationLists() has ModifyListCol,
		/// ModifyCol, ModifyRow and ItemCol all equal to 5 and inserts write 5 unless changed;
		/// loaded rows overwrite them with stored values.
		/// </summary>
		[JsonProperty]
		[Column(Name = "modify_list_col", DbType = "smallint")]
		public short ModifyListCol { get; set; } = 5;


		[JsonProperty]
		[Column(Name = "modify_col", DbType = "smallint")]
		public short ModifyCol { get; set; } = 5;

		[JsonProperty]
		[Column(Name = "modify_row", DbType = "smallint")]
		public short ModifyRow { get; set; } = 5;

		[JsonProperty]
		[Column(Name = "item_col", DbType = "smallint")]
		public short ItemCol { get; set; } = 5;

		/// <summary>
		/// Both timestamps are omitted from inserts and updates, so the database sets them.
		/// </summary>
		[JsonProperty]
		[Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
		public DateTime? CreatedAt { get; set; }

		[JsonProperty]
		[Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
		public DateTime? UpdatedAt { get; set; }

		// 直接输出子对象
		[JsonProperty]
		[Navigate("StationId")]
		public List<Entity.Setting.SettingStationOptions> OptionList { get; set; }

		/// <summary>
		/// Joined like OptionList: SettingStationListsToMenuCategory rows whose StationId equals
		/// this Id.
		/// </summary>
		[JsonProperty]
		[Navigate("StationId")]
		public List<Entity.Setting.SettingStationListsToMenuCategory> StationListsToMenuCategory { get; set; }
	}

}
