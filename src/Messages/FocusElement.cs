/*
 * Names the controls that a FocusMessage can ask the view to focus.
 */
namespace RUIANSearchAddin.Messages
{
	public enum FocusElement
	{
		SearchTextBox,
		ResultsListBox
	}
}
