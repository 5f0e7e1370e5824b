/*
 * Wraps a Banner whose trial, opt-out and dismiss actions call straight into the model. Update
 * shows or collapses the whole banner from model.IsShowing.
 */
using System.Windows;
using RalneTec.Components;
using RalneTec.PageModels;

namespace RalneTec.Pages;

/// <summary>
/// The Account/Sync "get paid" banner; hidden whenever the model isn't showing it.
/// </summary>
public sealed class AccountUpsellBanner : PageView
{
    readonly AccountUpsellModel model;

    public AccountUpsellBanner(AccountUpsellModel model) : base(model)
    {
        this.model = model;
        Child = new Banner(
            "Auto-categorize by project and get paid for your work with a RalneTec account",
            "Try free for 14 days", model.StartTrial,
            "Don't show again", model.OptOut,
            model.Dismiss);
        Update();
    }

    protected override void Update()
    {
        // Collapsed rather than Hidden, so the banner takes no layout space while the model isn't
        // showing it.
        Visibility = model.IsShowing ? Visibility.Visible : Visibility.Collapsed;
    }
}
