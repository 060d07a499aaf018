/// <summary>
/// Handler for a dialog's yes/no/ok button (PromptManager, UI_Dialog, UI_SureDialog, UI_Download).
/// </summary>
public delegate void DiagLogEvent();
