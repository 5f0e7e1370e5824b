/*
 * Builds an account page as a single vertical column: a status host, a left-aligned row of
 * actions, a horizontal divider, then each detail element in order. The callbacks passed to
 * LayoutSlots route each property to its part: Status to the status host, Actions into the actions
 * row through Fill, and Details by rebuilding the whole column.
 */
using System.Windows;
using System.Windows.Controls;
using RalneTec.Components;

namespace RalneTec.Layout;

public sealed class AccountPageLayout : Decorator
{
    public static readonly DependencyProperty StatusProperty = LayoutSlots.Register<AccountPageLayout>(
        nameof(Status),
        layout => layout.statusHost);

    public static readonly DependencyProperty ActionsProperty = LayoutSlots.RegisterList<AccountPageLayout>(
        nameof(Actions),
        layout => LayoutSlots.Fill(layout.actions, layout.Actions));

    public static readonly DependencyProperty DetailsProperty = LayoutSlots.RegisterList<AccountPageLayout>(
        nameof(Details),
        layout => layout.Arrange());

    private readonly Border statusHost = new();
    private readonly HStack actions = new(10) { HorizontalAlignment = HorizontalAlignment.Left };
    private readonly VStack column = new(20) { Margin = new Thickness(24, 20, 24, 20), VerticalAlignment = VerticalAlignment.Top };
    private readonly Border divider = Divider.Horizontal();

    public AccountPageLayout()
    {
        ThemePalette.Install();
        Child = column;
        // With Details still null, this first pass fills the column with only the three fixed
        // parts.
        Arrange();
    }

    public AccountPageLayout(
        UIElement status,
        IReadOnlyList<UIElement> actions,
        IReadOnlyList<UIElement> details)
        : this()
    {
        // The chained parameterless constructor has already built the column, so each assignment
        // runs its slot callback against parts that exist.
        Status = status;
        Actions = actions;
        Details = details;
    }

    public UIElement? Status
    {
        get { return (UIElement?)GetValue(StatusProperty); }
        set { SetValue(StatusProperty, value); }
    }

    public IReadOnlyList<UIElement>? Actions
    {
        get { return (IReadOnlyList<UIElement>?)GetValue(ActionsProperty); }
        set { SetValue(ActionsProperty, value); }
    }

    public IReadOnlyList<UIElement>? Details
    {
        get { return (IReadOnlyList<UIElement>?)GetValue(DetailsProperty); }
        set { SetValue(DetailsProperty, value); }
    }

    private void Arrange()
    {
        // Example: two details give five children, namely status host, actions row, divider, first
        // detail, second detail.
        LayoutSlots.Fill(column,
            [statusHost, actions, divider, .. Details ?? Array.Empty<UIElement>()]);
    }
}
