/*
 * Desktop application identifiers; the task panel opens them by value, with Guard and Browser
 * handled specially.
 */
namespace FixOS.Data
{
    public enum ApplicationType
    {
        Browser,
        Files,
        Scan,
        Link,
        Guard,
        Tasks,
        Notes,
        Store,
        Settings
    }
}
