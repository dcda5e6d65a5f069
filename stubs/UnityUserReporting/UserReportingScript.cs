// Stand-in for Unity's user reporting add-on (Cloud Diagnostics): UserReportingScript, the in-game bug report form; no report service is reachable here, so no report is made or sent.
using UnityEngine;

public enum UserReportingState
{
    IDLE,
}

public class UserReportingScript : MonoBehaviour
{
    public UserReportingState State { get; private set; } = UserReportingState.IDLE;

    // A report would be gathered and sent to the report service: there is none, so it stays idle.
    public void CreateUserReport()
    {
        Debug.LogWarning("No user report service is reachable from here.");
    }
}
