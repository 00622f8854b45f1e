/*
 * Picks the message box icon; Info and unlisted values show Information.
 */
namespace RUIANSearchAddin.Messages
{
	public enum UserMessageType
	{
		Error,
		Warning,
		Info
	}
}
