/*
 * Reply shape: an id plus an array of choices, each holding one message.
 */
namespace Bible_Bot
{
    public class ChatGPTResponse
    {
        public string id { get; set; }
        public ChatGPTChoices[] choices { get; set; }
    }

}
