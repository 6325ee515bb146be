/// <summary>
/// Connection state of the NetworkManager. The order matters: a status only rises (SetLoginStatus)
/// and the authentication loop waits while it is at or below DISCONNECTED.
/// </summary>
public enum LoginStatus
{
    ERROR = -1,
    DISCONNECTED = 0,
    AVAILABLE,
    AUTHENTICATED,
    LOGGEDIN
}
