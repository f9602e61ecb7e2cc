using System;

namespace Cybevex.Model
{
    /// <summary>
    /// The level of a message shown to the user.
    /// </summary>
    public enum MessageLevel
    {
        Error
    }

    /// <summary>
    /// A message shown to the user at the end of an interview.
    /// </summary>
    public class Message
    {
        public Message(string text, MessageLevel level)
        {
            Text = text;
            Level = level;
        }

        public string Text { get; private set; }

        public MessageLevel Level { get; private set; }

        public string Title { get; set; }
    }

    /// <summary>
    /// The message left when an action fails with an exception.
    /// </summary>
    public class ActionFailedMessage : Message
    {
        public ActionFailedMessage(string actionName, string error, string title)
            : base(actionName + " Failure: " + error, MessageLevel.Error)
        {
            Title = title;
        }
    }
}
