/*
 * One entry in a response's choices array, wrapping a single returned message.
 */
namespace Bible_Bot
{
    public class ChatGPTChoices
    {
        public ChatGPTMessage message { get; set; }
    }

}
