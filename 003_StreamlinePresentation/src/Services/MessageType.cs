/*
 * Five message kinds; Error is first, so it is the enum's default value.
 */
namespace Streamline.Presentation.Services;
public enum MessageType
{
	Error,
	Success,
	Info, 
	Positive,
	Warning
}
