/*
 * Conclusions a report can state, with None as the first value.
 */
namespace FixOS.Data
{
    public enum ReportConclusion
    {
        None,
        InsufficientData,
        NoKnownThreats,
        DangerousFile,
        FraudulentLink,
        UnauthorizedAccess,
        MaliciousViewer
    }
}
