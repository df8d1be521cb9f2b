/*
 * Button sets for message dialogs; OK and Ok are one value.
 */
namespace EvlaNia.Data
{
    public enum MessageDialogButtonType
    {
        All,
        Ok,
        OK = Ok,
        OkCancel,
        YesNo
    }
}
