/*
 * Carries the FocusElement to give focus to when this message is sent.
 */
namespace RUIANSearchAddin.Messages
{
    public class FocusMessage
    {
        public FocusElement FocusElement { get; set; }

        public FocusMessage(FocusElement focusElement)
        {
            FocusElement = focusElement;
        }
    }
}
