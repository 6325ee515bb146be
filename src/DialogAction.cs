/// <summary>
/// What the boot dialog's button does.
/// </summary>
public enum DialogAction
{
    EXIT,
    HELP,
    PERMISSION,
    WIFI
}
