// Stand-in for Unity's user reporting add-on (Cloud Diagnostics): UserReportingScript, the in-game bug report form. Creating a
// report shows the form; no report service is reachable here, so submitting it fails: the form closes and the error popup shows.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public enum UserReportingState
{
    IDLE,
    ShowingForm,
    SubmittingForm,
}

public class UserReportingScript : MonoBehaviour
{
    public Canvas UserReportForm;
    public InputField SummaryInput;
    public InputField DescriptionInput;
    public Canvas SubmittingPopup;
    public Canvas ErrorPopup;
    public UnityEvent UserReportSubmitting = new UnityEvent();

    public UserReportingState State { get; private set; } = UserReportingState.IDLE;

    public void CreateUserReport()
    {
        if (State != UserReportingState.IDLE) return;
        SummaryInput.text = "";
        DescriptionInput.text = "";
        ErrorPopup.enabled = false;
        UserReportForm.enabled = true;
        State = UserReportingState.ShowingForm;
    }

    public void SubmitUserReport()
    {
        if (State != UserReportingState.ShowingForm) return;
        State = UserReportingState.SubmittingForm;
        SubmittingPopup.enabled = true;
        UserReportSubmitting.Invoke();
        Debug.LogWarning("User report \"" + SummaryInput.text + "\" not sent: no user report service is reachable from here.");
        SubmittingPopup.enabled = false;
        UserReportForm.enabled = false;
        ErrorPopup.enabled = true;
        State = UserReportingState.IDLE;
    }

    public void CancelUserReport()
    {
        UserReportForm.enabled = false;
        State = UserReportingState.IDLE;
    }
}
