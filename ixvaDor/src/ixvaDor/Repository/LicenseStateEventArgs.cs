/*
 * Result of a license state report; ErrorCode defaults to zero, as on success.
 */
namespace ixvaDor.Repository;

public class LicenseStateEventArgs : EventArgs {
    public bool IsOk { get; }

    public int ErrorCode { get; }

    public LicenseStateEventArgs(bool isOk, int errorCode = 0)
    {
        IsOk = isOk;
        ErrorCode = errorCode;
    }
}
