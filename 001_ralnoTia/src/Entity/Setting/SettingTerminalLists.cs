/*
 * Maps setting_terminal_lists, one terminal per row with its connection settings (communication
 * type, ip, port, serial port, baud rate, time out), manufacturer, model, name, MID, pinpad and
 * print-after-batch flags, format id and sort. Unlike the other settings tables here, its Id is a
 * signed int. Each connection value is stored as varchar text, so callers must parse numeric ones
 * and cope with empty strings.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
namespace ralnoTia.Entity.Setting
{
	[JsonObject(MemberSerialization.OptIn)]
	[Table(Name = "setting_terminal_lists")]
	public partial class SettingTerminalLists
	{

		[JsonProperty]
		[Column(Name = "id", IsPrimary = true, IsIdentity = true)]
		public int Id { get; set; }

		[JsonProperty]
		[Column(Name = "additional", DbType = "varchar(45)")]
		public string Additional { get; set; }

		/// <summary>
		/// Free text; nothing in this class ties its value to which of the ip, port or serial
		/// fields must be filled.
		/// </summary>
		[JsonProperty]
		[Column(Name = "communication_type", DbType = "varchar(45)")]
		public string CommunicationType { get; set; }

		[JsonProperty]
		[Column(Name = "ip", DbType = "varchar(45)")]
		public string Ip { get; set; }

		[JsonProperty]
		[Column(Name = "serial_port", DbType = "varchar(45)")]
		public string SerialPort { get; set; }

		/// <summary>
		/// Baud rate and time out are text, so a stored "9600" has to be parsed into an integer
		/// before use.
		/// </summary>
		[JsonProperty]
		[Column(Name = "baud_rate", DbType = "varchar(45)")]
		public string BaudRate { get; set; }

		[JsonProperty]
		[Column(Name = "time_out", DbType = "varchar(45)")]
		public string TimeOut { get; set; }

		[JsonProperty]
		[Column(Name = "manufacturer", DbType = "varchar(45)")]
		public string Manufacturer { get; set; }

		[JsonProperty]
		[Column(Name = "model", DbType = "varchar(45)")]
		public string Model { get; set; }

		[JsonProperty]
		[Column(Name = "name", DbType = "varchar(45)")]
		public string Name { get; set; }

		/// <summary>
		/// MID allows 100 characters, more than the 45 of the other text columns in this table.
		/// </summary>
		[JsonProperty]
		[Column(Name = "mid", DbType = "varchar(100)")]
		public string MID { get; set; }

		/// <summary>
		/// The four tinyint(4) flags are nullable sbytes, so each can be null besides its stored
		/// number.
		/// </summary>
		[JsonProperty]
		[Column(Name = "is_screen_pinpad", DbType = "tinyint(4)")]
		public sbyte? IsScreenPinpad { get; set; }

		[JsonProperty]
		[Column(Name = "is_auto_print_after_batch", DbType = "tinyint(4)")]
		public sbyte? IsAutoPrintAfterBatch { get; set; }

		[JsonProperty]
		[Column(Name = "pinpad_signature", DbType = "tinyint(4)")]
		public sbyte? PinpadSignature { get; set; }

		[JsonProperty]
		[Column(Name = "pinpad_tip_adjustment", DbType = "tinyint(4)")]
		public sbyte? PinpadTipAdjustment { get; set; }

		[JsonProperty]
		[Column(Name = "port", DbType = "varchar(45)")]
		public string Port { get; set; }

		/// <summary>
		/// FormatId and Sort have no DbType, so FreeSql maps uint? and int? to its default column
		/// types.
		/// </summary>
		[JsonProperty]
		[Column(Name = "format_id")]
		public uint? FormatId { get; set; }

		[JsonProperty]
		[Column(Name = "sort")]
		public int? Sort { get; set; }

		[JsonProperty]
		[Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
		public DateTime? CreatedAt { get; set; }

		[JsonProperty]
		[Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
		public DateTime? UpdatedAt { get; set; }

	}
}
