/*
 * A notification payload holding text, details, severity and a caption for display.
 */
namespace RUIANSearchAddin.Messages
{
    public class UserMessage
    {
        public string Title { get; private set; }
        public string Message { get; set; }
        public string MessageDetails { get; set; }

        public UserMessageType MessageType { get; set; }

        public UserMessage(string message, string messageDetails, UserMessageType messageType)
        {
            Message = message;
            MessageDetails = messageDetails;
            MessageType = messageType;
            // The title is derived only here from the type: Error and Warning each get their own
            // caption, and any other type gets the informational caption.
            if (messageType == UserMessageType.Error)
                Title = "Chyba";
            else if (messageType == UserMessageType.Warning)
                Title = "Upozornění";
            else
                Title = "Informace";
        }
    }
}
