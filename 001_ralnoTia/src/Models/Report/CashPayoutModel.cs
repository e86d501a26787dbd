/*
 * Identifies one cash payout by its uint Id, together with an operator id and a station id.
 */
using ralnoTia.Entity.Setting;

namespace ralnoTia.Models.Report
{
    public class CashPayoutModel
    {
        public string OperatorId;
        public int StationId;
        public uint Id;
    }
}
