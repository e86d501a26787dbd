/*
 * Carries one notice for a batch and a terminal, with a code, a message and an sbyte read flag
 * instead of a bool.
 */
namespace ralnoTia.Models.JsonObject
{
    public class BatchNotificationModel
    {
        public uint BatchId { get; set; }
        public string TerminalName { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
        public sbyte IsRead { get; set; }
    }
}
