/*
 * Incident results: None, Prevented or Recovered.
 */
namespace FixOS.Data
{
    public enum IncidentOutcome
    {
        None,
        Prevented,
        Recovered
    }
}
