/// <summary>
/// The stages of a bug report: idle, building the report, showing the form, submitting it.
/// </summary>
public enum BugReportingState {
	Idle,
	CreatingBugReport,
	ShowingForm,
	SubmittingForm
}
