/*
 * Pairs one clock-in/out list record with a user record.
 */
using ralnoTia.Entity.Common;
using ralnoTia.Entity.User;

namespace ralnoTia.Models
{
    public class ClockInOutModel
    {
        public ClockInOutList ClockList { get; set; }

        public UserList User { get; set; }
    }
}
