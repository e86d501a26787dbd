/*
 * Message envelope with an untyped Data payload; Code and Alarm are nullable, so either may be
 * absent.
 */
using ralnoTia.Entity.Order;

namespace ralnoTia.Models
{
    public class SocketMessage
    {
        public int? Code { get; set; }

        public bool? Alarm { get; set; }

        public string Message { get; set; }

        public object Data { get; set; }

        public string Description { get; set; }
    }
}
