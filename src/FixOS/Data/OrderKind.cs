/*
 * Order categories; the task panel shows Tutorial orders as having no deadline.
 */
namespace FixOS.Data
{
    public enum OrderKind
    {
        Tutorial,
        Delivery,
        Workshop,
        Portfolio,
        Resume,
        Invoice,
        ShopAccount,
        CloudNotice,
        Backup,
        Giveaway,
        PhotoAccount,
        Studio
    }
}
