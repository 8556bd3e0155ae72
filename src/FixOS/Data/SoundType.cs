/*
 * Sound effect identifiers. They cover interface feedback, window and notification events, and
 * game actions such as scans, quarantine, purchases, evidence and order changes.
 */
namespace FixOS.Data
{
    public enum SoundType
    {
        Click,
        Hover,
        WindowOpen,
        WindowClose,
        Message,
        Notification,
        Success,
        Warning,
        Error,
        Quarantine,
        ScanComplete,
        Purchase,
        Expired,
        SecurityAlert,
        Boot,
        Reward,
        OrderArrived,
        OrderAccepted,
        ScanStart,
        Evidence,
        FileTrash,
        FileRestore,
        LinkChecked,
        SessionRevoked,
        ProtectionUpdated,
        PageOpen
    }
}
