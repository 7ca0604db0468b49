/*
 * Constant identifiers for a Telegram bot: a chat id, display name, username and token.
 */
namespace TalvaLio.Common
{
    public class TelegramTalvaLioRobot
    {
        public const string BelriToChatId = "<TELEGRAM_CHAT_ID>";
        public const string Name = "TalvaLioRobot";
        public const string Username = "TalvaLioRobot";
        public const string Token = "<TELEGRAM_BOT_TOKEN>";
    }
}
