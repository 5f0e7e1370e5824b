/*
 * Shows the account's connection status, one sign-in or sign-out button, and optional sync, update
 * and error lines. The constructor builds the controls once. Update runs at construction and,
 * through PageView, on every model change; it decides which button and which detail lines the
 * layout holds.
 */
using System.Collections.Generic;
using System.Windows;
using RalneTec.Components;
using RalneTec.Layout;
using RalneTec.PageModels;

namespace RalneTec.Pages;

/// <summary>
/// Account & Sync: the connection status, the sign-in / sign-out action, and
/// sync status.
/// </summary>
public sealed class AccountPage : PageView
{
    readonly AccountPageModel model;
    readonly ConnectionStatusView status = new();
    readonly DestructiveButton signOut;
    readonly PrimaryButton signIn;
    readonly AccountPageLayout layout;

    public AccountPage(AccountPageModel model) : base(model)
    {
        this.model = model;
        signOut = new DestructiveButton("Sign out", model.SignOut);
        signIn = new PrimaryButton("Sign in", model.SignIn);
        // Actions and details start empty, and the Update call below fills them.
        layout = new AccountPageLayout(status, [], []);
        Child = layout;
        Update();
    }

    protected override void Update()
    {
        status.IsConnected = model.IsSignedIn;

        UIElement action = model.IsSignedIn ? signOut : signIn;
        // The action list is replaced only when it isn't already exactly the chosen button, so
        // most model changes leave the layout's actions untouched.
        if (layout.Actions.Count is not 1 || layout.Actions[0] != action)
        {
            layout.Actions = [action];
        }

        // Details are rebuilt on every update in a fixed order: sync summary, update notice, then
        // error. Each line appears only when its model value is non-null, so when all three are
        // null the list is empty.
        var details = new List<UIElement>();
        if (model.SyncSummary is { } syncSummary)
        {
            details.Add(TextStyles.SecondaryCaptionStyle(TextStyles.Text(syncSummary, TextStyle.Callout)));
        }
        if (model.UpdateMessage is { } updateMessage)
        {
            details.Add(new NoticeText(updateMessage));
        }
        if (model.ErrorMessage is { } errorMessage)
        {
            details.Add(new ErrorText(errorMessage));
        }

        layout.Details = details;
    }
}
