/*
 * Shows a settings row with a title, an optional secondary detail line and a lock icon on the
 * left, and a switch-styled toggle button on the right. Title, Detail and IsLocked all route to
 * UpdateContent, which redraws every label and the switch's enabled state from current values.
 * IsOn mirrors the toggle in both directions: the toggle's Checked and Unchecked events set IsOn,
 * and IsOn's change callback sets the toggle's check state and raises IsOnChanged.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// <summary>
/// Switch row: a label column on the left, the toggle on the right, plus an optional secondary
/// second line. <para/>
/// A locked row shows a lock icon and disables the switch, so the setting cannot be changed.
/// </summary>
public sealed class SettingToggleRow : Decorator
{
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(SettingToggleRow),
        new PropertyMetadata(string.Empty, (e, _) => ((SettingToggleRow) e).UpdateContent())
    );
    public static readonly DependencyProperty DetailProperty = DependencyProperty.Register(
        nameof(Detail), typeof(string), typeof(SettingToggleRow),
        new PropertyMetadata(null, (e, _) => ((SettingToggleRow) e).UpdateContent())
    );
    public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(
        nameof(IsOn), typeof(bool), typeof(SettingToggleRow),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOnChanged)
    );
    public static readonly DependencyProperty IsLockedProperty = DependencyProperty.Register(
        nameof(IsLocked), typeof(bool), typeof(SettingToggleRow),
        new PropertyMetadata(false, (e, _) => ((SettingToggleRow) e).UpdateContent())
    );
    private readonly TextBlock titleText;
    private readonly TextBlock detailText;
    private readonly SymbolImage lockIcon;
    private readonly ToggleButton toggle;

    public SettingToggleRow()
    {
        titleText = TextStyles.Wrapping(TextStyles.Text(string.Empty, TextStyle.Body));
        detailText = TextStyles.Wrapping(TextStyles.SecondaryCaptionStyle(TextStyles.Text(string.Empty, TextStyle.Body)));
        lockIcon = (new SymbolImage("lock.fill", 12) { ToolTip = "Always on" }).Secondary();
        toggle = new ToggleButton() { VerticalAlignment = VerticalAlignment.Center };
        ThemePalette.Install();
        toggle.SetResourceReference(FrameworkElement.StyleProperty, "SwitchToggleStyle");
        // Setting IsOn here runs OnIsOnChanged, which finds the toggle already matching and only
        // raises IsOnChanged.
        toggle.Checked += delegate { IsOn = true; };
        toggle.Unchecked += delegate { IsOn = false; };

        HStack labelColumn = new HStack(6, ((new VStack(2, titleText, detailText))).Flexible(), lockIcon)
        {
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        Grid.SetColumn(toggle, 1);

        Grid grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
        grid.Children.Add(labelColumn);
        grid.Children.Add(toggle);
        Child = grid;
        // Needed because property callbacks do not fire for default values: without it a row left
        // at its defaults would show an empty detail line and the lock icon, and the toggle would
        // have no automation name.
        UpdateContent();
    }

    public SettingToggleRow(string title, bool isOn, string? detail = null, bool isLocked = false) : this()
    {
        // Detail left at null and isLocked left false equal the defaults and trigger no callback;
        // the state set by UpdateContent in the parameterless constructor covers them.
        Title = title; Detail = detail; IsOn = isOn; IsLocked = isLocked;
    }

    public event EventHandler<bool>? IsOnChanged;

    public string Title { get => (string) GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string? Detail { get => (string?) GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
    public bool IsOn { get => (bool) GetValue(IsOnProperty); set => SetValue(IsOnProperty, value); }
    public bool IsLocked { get => (bool) GetValue(IsLockedProperty); set => SetValue(IsLockedProperty, value); }

    private void UpdateContent()
    {
        titleText.Text = Title;
        detailText.Text = Detail ?? string.Empty;
        // Only null hides the detail line; an empty string keeps it visible with no text.
        detailText.Visibility = Detail == null ? Visibility.Collapsed : Visibility.Visible;
        lockIcon.Visibility = IsLocked ? Visibility.Visible : Visibility.Collapsed;
        // Locking disables only the switch; IsOn can still be changed from code or a binding.
        toggle.IsEnabled = !IsLocked;
        AutomationProperties.SetName(toggle, Title);
    }

    private static void OnIsOnChanged(DependencyObject element, DependencyPropertyChangedEventArgs arguments)
    {
        SettingToggleRow self = (SettingToggleRow) element;
        bool value = (bool) arguments.NewValue!;

        // IsChecked is a nullable bool, so an indeterminate toggle also counts as different and is
        // set; when the change came from the toggle itself, the write is skipped.
        if (self.toggle.IsChecked != value) { self.toggle.IsChecked = value; }  // keep the toggle in sync
        self.IsOnChanged?.Invoke(self, value);
    }
}
