/// <summary>
/// The arena safe's fillStatus as the server reports it: closed (2), open (1) or closing (0).
/// </summary>
public enum SafeLockStatus
{
    unlocked = 1,
}
