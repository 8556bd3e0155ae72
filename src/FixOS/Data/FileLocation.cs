/*
 * Where a file sits: available, quarantined or in trash.
 */
namespace FixOS.Data
{
    public enum FileLocation
    {
        Available,
        Quarantine,
        Trash
    }
}
