namespace FixOS.Data
{
    /// <summary>
    /// Severity levels for notices: Info, Success, Warning or Error.
    /// </summary>
    public enum NoticeType { Info, Success, Warning, Error }
}
