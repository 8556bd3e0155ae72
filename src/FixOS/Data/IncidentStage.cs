/*
 * Incident phases; Compromised adds password and second-factor goals in Tasks.
 */
namespace FixOS.Data
{
    public enum IncidentStage
    {
        NotStarted,
        Verification,
        Compromised,
        Completed
    }
}
