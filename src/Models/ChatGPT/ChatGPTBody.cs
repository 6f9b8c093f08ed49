/*
 * Request body holding a model name and an ordered array of chat messages.
 */
using System;

namespace Bible_Bot
{
    public class ChatGPTBody
    {
        public String model { get; set; }
        public ChatGPTMessage[] messages { get; set; }
    }
}
