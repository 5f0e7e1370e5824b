/*
 * Builds the app's chrome in code: a fixed 200-wide sidebar column, a divider column, and a star
 * column holding a content grid capped at 900, with a banner row above the content row. Selection
 * is the one source of truth. Clicking a sidebar row or the account button writes Selection, and
 * its change callback re-syncs the list highlight and the footer background, then raises
 * SelectionChanged. The isSyncingSelection flag keeps SyncSidebar's own writes to the ListBox from
 * feeding back into Selection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using RalneTec.ComponentModels;
using RalneTec.Components;

namespace RalneTec.Layout;

/// <summary>
/// Whole-app chrome: a left sidebar (the main views, with the account section pinned
/// to its foot) beside a content pane capped at the design's 900pt width.
/// </summary>
public sealed class AppShell : Decorator
{
    /// <summary>
    /// This caps the content grid, not its column. In a 1400-wide shell the third column gets 1400
    /// − 200 minus the divider width, and the stretched content grid is held to 900 inside it.
    /// </summary>
    public const double ContentMaxWidth = 900;
    /// <summary>The sidebar's width.</summary>
    public const double SidebarWidth = 200;

    /// <summary>
    /// Defaults to Activity and binds two-way, so a bound view model both drives and receives
    /// sidebar choices. WPF runs the callback only when the value actually changes, so re-selecting
    /// the current item raises no event.
    /// </summary>
    public static readonly DependencyProperty SelectionProperty =
        DependencyProperty.Register(nameof(Selection), typeof(NavigationItem), typeof(AppShell),
            new FrameworkPropertyMetadata(NavigationItem.Activity,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectionChanged));

    public event EventHandler<NavigationItem>? SelectionChanged;

    private readonly ListBox sidebarList;
    private readonly Border accountFooterHost;
    private readonly PaddedSlot bannerHost;
    private readonly Border contentHost;
    /// <summary>
    /// True only while SyncSidebar assigns SelectedItem, so the ListBox handler ignores that
    /// programmatic change instead of writing Selection back.
    /// </summary>
    private bool isSyncingSelection;

    public NavigationItem Selection
    {
        get => (NavigationItem)GetValue(SelectionProperty);
        set => SetValue(SelectionProperty, value);
    }

    public UIElement? AccountFooter
    {
        get => (UIElement?)GetValue(AccountFooterProperty);
        set => SetValue(AccountFooterProperty, value);
    }

    public UIElement? Banner
    {
        get => (UIElement?)GetValue(BannerProperty);
        set => SetValue(BannerProperty, value);
    }

    public UIElement? Content
    {
        get => (UIElement?)GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    public static readonly DependencyProperty AccountFooterProperty =
        LayoutSlots.Register<AppShell>(nameof(AccountFooter), shell => shell.accountFooterHost);

    public static readonly DependencyProperty BannerProperty =
        LayoutSlots.Register<AppShell>(nameof(Banner), shell => shell.bannerHost);

    public static readonly DependencyProperty ContentProperty =
        LayoutSlots.Register<AppShell>(nameof(Content), shell => shell.contentHost);

    private static void OnSelectionChanged(
        DependencyObject element, DependencyPropertyChangedEventArgs arguments)
    {
        var shell = (AppShell)element;
        shell.SyncSidebar();
        shell.SelectionChanged?.Invoke(shell, (NavigationItem)arguments.NewValue);
    }

    public AppShell()
    {
        sidebarList = new ListBox
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Margin = new Thickness(4, 8, 4, 0),
        };
        accountFooterHost = new Border
        {
            Padding = new Thickness(10, 8, 10, 8),
            CornerRadius = new CornerRadius(6),
        };
        bannerHost = new PaddedSlot { Padding = new Thickness(24, 16, 24, 0) };
        contentHost = new Border();

        ThemePalette.Install();

        // Each row carries its NavigationItem in Tag, and both the selection handler and
        // SyncSidebar match rows through that Tag rather than by index.
        foreach (var item in NavigationItemExtensions.SidebarItems)
        {
            var listBoxItem = new ListBoxItem
            {
                Tag = item,
                Content = new HStack(10,
                    new SymbolImage(item.SystemImage(), 16),
                    TextStyles.Text(item.Title(), TextStyle.Body)),
            };
            AutomationProperties.SetName(listBoxItem, item.Title());
            sidebarList.Items.Add(listBoxItem);
        }
        sidebarList.SelectionChanged += (_, _) =>
        {
            if (isSyncingSelection) return;
            if (sidebarList.SelectedItem is ListBoxItem { Tag: NavigationItem item })
                Selection = item;
            else
                SyncSidebar(); // Reject deselection keeps the current highlighted item.
        };

        var account = new Button
        {
            Content = accountFooterHost,
            Margin = new Thickness(8),
        };
        account.SetResourceReference(Control.StyleProperty, "AccountButtonStyle");
        account.Click += (_, _) => Selection = NavigationItem.Account;
        AutomationProperties.SetName(account, NavigationItem.Account.Title());

        var sidebarFoot = new StackPanel { Children = { Divider.Horizontal(), account } };
        // The foot must be added before the list. With LastChildFill, the last child takes the
        // space left after the bottom-docked foot, so swapping the order would stretch the foot
        // instead.
        DockPanel.SetDock(sidebarFoot, Dock.Bottom);
        var sidebar = new DockPanel { Width = SidebarWidth, LastChildFill = true };
        sidebar.Children.Add(sidebarFoot);
        sidebar.Children.Add(sidebarList);
        ThemePalette.SetPaletteBrush(sidebar, Panel.BackgroundProperty, PaletteColor.SidebarBackground);

        var content = new Grid { MaxWidth = ContentMaxWidth };
        content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        content.Children.Add(bannerHost);
        content.Children.Add(contentHost);
        Grid.SetRow(contentHost, 1);
        var column = new Grid();
        column.Children.Add(content);
        ThemePalette.SetPaletteBrush(column, Panel.BackgroundProperty, PaletteColor.ContentBackground);

        var divider = Divider.Vertical();
        Grid.SetColumn(divider, 1);
        Grid.SetColumn(column, 2);
        var root = new Grid();
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(SidebarWidth) });
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        root.Children.Add(sidebar);
        root.Children.Add(divider);
        root.Children.Add(column);
        Child = root;

        // Highlights the default Activity row at construction, because the property callback does
        // not run for a default value.
        SyncSidebar();
        // Window.GetWindow returns null when the shell is not hosted in a Window, and the title is
        // then skipped. Loaded can fire again after the shell is reattached, which reapplies the
        // title.
        Loaded += (_, _) =>
        {
            if (Window.GetWindow(this) is { } window)
                SystemWindowTitle.Apply(window, LayoutModule.WindowTitle);
        };
    }

    /// <summary>
    /// Chains to the parameterless constructor so the hosts exist before the slots are assigned.
    /// Passing Activity raises no SelectionChanged because it equals the default.
    /// </summary>
    public AppShell(
        NavigationItem selection,
        UIElement accountFooter,
        UIElement banner,
        UIElement content) : this()
    {
        Selection = selection;
        AccountFooter = accountFooter;
        Banner = banner;
        Content = content;
    }

    private void SyncSidebar()
    {
        isSyncingSelection = true;
        // FirstOrDefault yields null when no row carries the current Selection, which leaves the
        // list with nothing highlighted.
        sidebarList.SelectedItem = sidebarList.Items
            .OfType<ListBoxItem>()
            .FirstOrDefault(item => item.Tag is NavigationItem value && value == Selection);
        isSyncingSelection = false;

        // The account entry shows as selected only through the footer's accent brush, and any
        // other selection clears it back to transparent.
        if (Selection == NavigationItem.Account)
        {
            ThemePalette.SetPaletteBrush(accountFooterHost, Border.BackgroundProperty, PaletteColor.Accent);
            return;
        }
        accountFooterHost.Background = Brushes.Transparent;
    }
}
