using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalneTec.Components;
using RalneTec.Layout;
using RalneTec.Pages;

namespace RalneTec.App;

/// <summary>
/// The main window's content: the app shell with the page for its selection, the account
/// footer, the update and account banners, and the toast overlay above it all.
/// </summary>
internal sealed class RootView : Decorator
{
    public RootView(AppContainer container, Action reportProblem)
    {
        this.container = container;
        this.reportProblem = reportProblem;
        // The update banner exists only when updating is configured.
        banners = new VStack(
            8,
            container.UpdateBannerModel is { } updateBannerModel ? new UpdateBanner(updateBannerModel) : null,
            new AccountUpsellBanner(container.AccountUpsellModel));
        // The banner slot drops its padding only when its own child is collapsed, so the stack
        // collapses whenever no banner is showing.
        foreach (UIElement banner in banners.Children)
            VisibilityDescriptor.AddValueChanged(banner, (_, _) => UpdateBannersVisibility());
        UpdateBannersVisibility();
        shell = new AppShell(
            NavigationItem.Activity,
            new AccountFooter(container.AccountModel),
            banners,
            Page(NavigationItem.Activity));
        shell.SelectionChanged += (_, selection) => shell.Content = Page(selection);
        Child = shell.ToastOverlay(container.Toasts);
    }

    /// <summary>
    /// Builds a fresh page for the selection; each page keeps its state in its model.
    /// </summary>
    UIElement Page(NavigationItem selection) => selection switch
    {
        NavigationItem.Activity => new ActivityPage(container.ActivityModel),
        NavigationItem.Trends => new TrendsPage(container.TrendsModel),
        NavigationItem.Stats => new StatsPage(container.StatsModel),
        NavigationItem.Settings => new SettingsPage(container.SettingsModel, reportProblem),
        _ => new AccountPage(container.AccountModel)
    };

    void UpdateBannersVisibility()
    {
        banners.Visibility = banners.Children.Cast<UIElement>().Any(banner => banner.Visibility == Visibility.Visible)
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    static readonly DependencyPropertyDescriptor VisibilityDescriptor =
        DependencyPropertyDescriptor.FromProperty(VisibilityProperty, typeof(UIElement));

    readonly AppContainer container;
    readonly Action reportProblem;
    readonly VStack banners;
    readonly AppShell shell;
}
