/*
 * Choices for showing text, an image, or both; Text is default.
 */
namespace Leap.Timesheet.ObjectModel
{
    public enum DisplayStyle
    {
        Text,
        Image,
        ImageAndText
    }
}
