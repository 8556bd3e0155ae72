/*
 * Upgrade kinds, identified by enum value.
 */
namespace FixOS.Data
{
    public enum UpgradeType
    {
        SSD,
        RAM,
        LinkPro,
        Planner
    }
}
