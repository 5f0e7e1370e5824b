using RalneTec.Components;
using RalneTec.PageModels;

namespace RalneTec.Pages;

/// <summary>
/// The status column's footer: a dot + "Connected" / "Not connected" label,
/// tracking the account's sign-in state live.
/// </summary>
public sealed class AccountFooter : PageView
{
    readonly AccountPageModel model;
    readonly StatusLight statusLight = new(StatusLightState.Neutral);

    public AccountFooter(AccountPageModel model) : base(model)
    {
        // Both the light and the label come from IsSignedIn, so they can never disagree.
        this.model = model;
        Child = statusLight;
        // Fill in the light before the page is loaded. Observing, and later refreshes, start only
        // on Loaded.
        Update();
    }

    protected override void Update()
    {
        statusLight.State = model.IsSignedIn ? StatusLightState.Good : StatusLightState.Neutral;
        statusLight.Label = model.IsSignedIn ? "Connected" : "Not connected";
    }
}
