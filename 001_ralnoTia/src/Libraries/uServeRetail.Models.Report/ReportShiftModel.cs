using System.Collections.Generic;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;

namespace uServeRetail.Models.Report
{
    /// <summary>
    /// A shift summary request (filters from the body) and the rows the route loads for printing.
    /// </summary>
    public class ReportShiftModel
    {
        public ulong TransactionGroupId { get; set; }
        public uint OperatorId { get; set; }
        public int StationId { get; set; }
        public uint ShiftId { get; set; }
        public decimal ManualCash { get; set; }
        public List<SettingCashHistory> CashHistory { get; set; }
        public List<OrderPayments> OrderPayments { get; set; }
        public List<OrderLists> OrderLists { get; set; }
    }

    /// <summary>The payment methods compared with OrderPayments.PaymentMethod: the stored values of PaymentType.Types.</summary>
    public enum PaymentMethod
    {
        CREDIT = (int)PaymentType.Types.Credit_Card,
        CASH = (int)PaymentType.Types.Cash,
        EBT = (int)PaymentType.Types.EBT
    }
}
