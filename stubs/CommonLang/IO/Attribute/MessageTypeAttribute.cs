// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;

namespace CommonLang.IO.Attribute
{
    /// <summary>
    /// The message id a message class is sent with.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class MessageTypeAttribute : System.Attribute
    {
        public readonly int MessageID;

        public MessageTypeAttribute(int messageID)
        {
            MessageID = messageID;
        }
    }
}
