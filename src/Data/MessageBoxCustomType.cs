/*
 * Five kinds a custom message box can be shown as.
 */
namespace EvlaNia.Data
{
    public enum MessageBoxCustomType
    {
        Info,
        Confirmation,
        Success,
        Warning,
        Error
    }
}
