/*
 * Tutorial stages listed from opening the browser through buying an SSD, ending at Completed.
 */
namespace FixOS.Data
{
    public enum TutorialStep
    {
        OpenBrowser,
        Register,
        AcceptOrder,
        OpenTasks,
        OpenFiles,
        InspectFile,
        ReadNotes,
        AnalyzeFile,
        CollectEvidence,
        QuarantineFile,
        SendReport,
        BuySSD,
        ExplainDeadlines,
        Completed
    }
}
