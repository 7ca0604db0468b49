/*
 * Declares a typed text message and the MessageTypes and MessageStatus enums. Message resolves
 * MessageTypes without a using directive because its namespace is nested inside TalvaLio.Common.
 */
namespace TalvaLio.Common.Models
{
    public class Message
    {
        public int Id { get; set; }
        public MessageTypes MessageType { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }
}

namespace TalvaLio.Common
{
    public enum MessageTypes
    {
        Text = 0,
        CpList = 1,
        RaceData = 2,
        AppData = 3
    }

    public enum MessageStatus
    { 
        New = 0,
        Sent = 1,
        Received = 2
    }
}
