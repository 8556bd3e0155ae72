/*
 * Order lifecycle states, rendered as text through GameText.Status.
 */
namespace FixOS.Data
{
    public enum OrderStatus
    {
        Available,
        InProgress,
        ReadyToReport,
        Completed,
        Expired
    }
}
