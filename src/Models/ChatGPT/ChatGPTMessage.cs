/*
 * A single chat message, pairing a role string with its text content.
 */
namespace Bible_Bot
{
    public class ChatGPTMessage
    {
        public string role { get; set; }
        public string content { get; set; }
    }

}
