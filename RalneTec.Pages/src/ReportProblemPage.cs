/*
 * Shows a problem-report form and, once the model reports the report as sent, a thank-you dialog
 * in its place. Both dialogs are built once in the constructor. Update runs at construction and on
 * every model change; it picks the dialog and copies text, toggle state, enabled state, warnings
 * and the send button's title and availability from the model. Field edits flow straight back into
 * the model's properties. Cancel and Done both call StartOver on the model before invoking the
 * caller's dismiss action.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RalneTec.Components;
using RalneTec.Layout;
using RalneTec.PageModels;

namespace RalneTec.Pages;

/// <summary>
/// The Report a Problem dialog: a description area, an email field, a
/// "what gets sent" disclosure, and the failure/length messages.
/// </summary>
public sealed class ReportProblemPage : PageView
{
    /// <summary>Identifier for reopening this window.</summary>
    public const string WindowIdentifier = "report-problem";
    public const string WindowTitle = "Report a Problem";

    readonly ReportProblemModel model;
    readonly TextArea messageArea;
    readonly ErrorText messageLengthWarning;
    readonly EmailField emailField;
    readonly CheckboxToggle diagnosticsToggle;
    readonly DisclosedText diagnosticsText;
    readonly ErrorText failureText;
    readonly PrimaryButton sendButton;
    readonly DialogLayout formDialog;
    readonly DialogLayout sentDialog;

    public ReportProblemPage(ReportProblemModel model, Action dismiss) : base(model)
    {
        this.model = model;
        messageArea = new TextArea(model.Message, "Describe the problem");
        // Both error lines start empty. Show, called from Update, sets their text and collapses
        // them while the model's message is null.
        messageLengthWarning = new ErrorText(string.Empty);
        emailField = new EmailField(model.Email, "Your email address");
        diagnosticsToggle = new CheckboxToggle("Include diagnostics", model.IncludesDiagnostics);
        // A null Diagnostics is shown as empty text at construction. Update later assigns
        // model.Diagnostics unchanged.
        diagnosticsText = new DisclosedText("What gets sent", model.Diagnostics ?? string.Empty);
        failureText = new ErrorText(string.Empty);

        messageArea.TextChanged += (_, text) => model.Message = text;
        emailField.TextChanged += (_, text) => model.Email = text;
        diagnosticsToggle.IsOnChanged += (_, isOn) => model.IncludesDiagnostics = isOn;

        // StartOver runs before dismiss, so the model is reset before the window is closed.
        var cancel = new SecondaryButton("Cancel", () => { model.StartOver(); dismiss(); })
        {
            IsCancel = true
        };
        sendButton = new PrimaryButton("Send", model.Send) { IsDefault = true };

        formDialog = new DialogLayout(
            "Report a problem",
            [
                TextStyles.Wrapping(TextStyles.BodyTextStyle(TextStyles.Text(
                    "Tell us what went wrong and we'll get back to you by email.",
                    TextStyle.Callout))),
                messageArea,
                messageLengthWarning,
                emailField,
                LeftAligned(diagnosticsToggle),
                diagnosticsText,
                failureText
            ],
            [cancel, sendButton]);

        sentDialog = new DialogLayout(
            "Report sent",
            [TextStyles.Wrapping(TextStyles.BodyTextStyle(
                TextStyles.Text("Thanks — we'll get back to you by email.", TextStyle.Callout)))],
            [new PrimaryButton("Done", () => { model.StartOver(); dismiss(); }) { IsDefault = true }]);

        Update();
    }

    protected override void Update()
    {
        // Both dialogs are kept as fields, so switching back from the sent dialog shows the same
        // form controls with their current values.
        Child = model.IsSent ? sentDialog : formDialog;

        // Text is written back only on a difference, so the keystroke that just changed Message
        // isn't applied to the box a second time.
        if (messageArea.Text != model.Message)
        {
            messageArea.Text = model.Message;
        }
        if (emailField.Text != model.Email)
        {
            emailField.Text = model.Email;
        }
        diagnosticsToggle.IsOn = model.IncludesDiagnostics;
        diagnosticsText.Text = model.Diagnostics;

        // Inputs are locked while a send is in progress. The send button's enabled state comes
        // from CanSend instead.
        bool fieldsEnabled = !model.IsSending;
        messageArea.IsEnabled = fieldsEnabled;
        emailField.IsEnabled = fieldsEnabled;
        diagnosticsToggle.IsEnabled = fieldsEnabled;

        Show(messageLengthWarning, model.MessageLengthWarning);
        // The email field is collapsed entirely when the model doesn't ask for it, rather than
        // shown empty.
        emailField.Visibility = model.ShowsEmailField ? Visibility.Visible : Visibility.Collapsed;
        Show(failureText, model.FailureMessage);

        sendButton.Title = model.IsSending ? "Sending…" : "Send";
        sendButton.IsEnabled = model.CanSend;
    }

    protected override void PageDidAppear()
    {
        // Runs after PageView has subscribed to the model and called Update, so the model's own
        // appear work starts with the page already observing it.
        model.PageDidAppear();
    }

    /// <summary>
    /// A null message means no error, giving empty text and Collapsed so the line takes no space.
    /// Any non-null string, even an empty one, makes the line visible.
    /// </summary>
    static void Show(ErrorText errorText, string? message)
    {
        errorText.Text = message ?? string.Empty;
        errorText.Visibility = message is null ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Sets the alignment on the element itself and returns it, so it can be used inline inside the
    /// dialog's content list.
    /// </summary>
    static UIElement LeftAligned(FrameworkElement element)
    {
        element.HorizontalAlignment = HorizontalAlignment.Left;
        return element;
    }
}
