namespace ralnoTia.Common
{
    /// <summary>
    /// Codes of the notices sent through NotifyClient and relayed to the WebSocket clients
    /// (SocketService forwards 1, 2, 3, 9, 11, 13 and 14). ZoneTableMerge reads it as WS_RELAY_MESSAGE.
    /// </summary>
    public enum MqttMsgType
    {
        /// <summary>Order or table changed: the literal 1 of the other notifiers.</summary>
        SendOrder = 1,
        PUBLIC = 1,
        /// <summary>Queue board rows added (PrintKitchen sends 9 after the same step).</summary>
        QueueList = 9,
        /// <summary>A new online order was saved.</summary>
        PrintOrder = 11,
        /// <summary>KDS list refresh (the literal 13 of the KDS routes).</summary>
        NewKds = 13
    }
}
