using System.Windows;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// <summary>
/// An account's sign-in status: a status light, with the account's label beneath it when there is one.
/// </summary>
public sealed class ConnectionStatusView : ComponentView
{
    public static readonly DependencyProperty IsConnectedProperty =
        Property<ConnectionStatusView, bool>(nameof(IsConnected), false);

    public static readonly DependencyProperty AccountLabelProperty =
        Property<ConnectionStatusView, string>(nameof(AccountLabel), null);

    public ConnectionStatusView()
    {
        // Builds once up front, because the property callbacks fire only when a value differs from
        // its default.
        Refresh();
    }

    /// <param name="isConnected">Whether an account is currently signed in.</param>
    /// <param name="accountLabel">The signed-in account's label, if any.</param>
    public ConnectionStatusView(bool isConnected, string accountLabel = null)
    {
        // Each assignment that changes its value triggers a rebuild through the property callback,
        // before the final explicit one.
        IsConnected = isConnected;
        AccountLabel = accountLabel;
        Refresh();
    }

    /// <summary>Whether an account is currently signed in.</summary>
    public bool IsConnected
    {
        get => (bool)GetValue(IsConnectedProperty);
        set => SetValue(IsConnectedProperty, value);
    }

    /// <summary>The account's label, shown under the status light; none when null.</summary>
    public string AccountLabel
    {
        get => (string)GetValue(AccountLabelProperty);
        set => SetValue(AccountLabelProperty, value);
    }

    protected override UIElement Build()
    {
        var accountLabel = AccountLabel;
        return new VStack(4,
            new StatusLight(IsConnected ? StatusLightState.Good : StatusLightState.Neutral,
                IsConnected ? "Signed in" : "Not signed in"),
            accountLabel != null ? TextStyles.Secondary(TextStyles.Text(accountLabel, TextStyle.Callout)) : null)
        {
            Alignment = HorizontalAlignment.Left,
        };
    }
}
