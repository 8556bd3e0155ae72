/*
 * Objective checks evaluated by World.IsConditionMet; EvidenceCollected and TrustedPageViewed
 * change how a goal opens.
 */
namespace FixOS.Data
{
    public enum ConditionType
    {
        FilePropertiesViewed,
        FileScanned,
        FileQuarantined,
        FileAvailable,
        LinkAnalyzed,
        LinkPageViewed,
        TrustedPageViewed,
        EvidenceCollected,
        SessionsReviewed,
        ForeignSessionConfirmed,
        SessionRevoked,
        PasswordChanged,
        SecondFactorEnabled
    }
}
