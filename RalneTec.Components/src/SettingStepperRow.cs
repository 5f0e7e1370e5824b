/*
 * Lays out a settings row with a title on the left and, on the right, a numeric text box, a
 * repeating up/down button pair and a unit label. The integer Value dependency property is the
 * committed state. Text typed into the box stays a draft until Return or loss of focus commits it,
 * while the buttons and the Up and Down keys step Value by one. Committed and stepped values are
 * clamped to the range, and every change to Value rewrites the box and raises ValueChanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using RalneTec.ComponentModels;
using RalneTec.Core;

namespace RalneTec.Components;

/// <summary>
/// Numeric stepper row: title + an editable numeric field with a unit label, and an increment/decrement
/// pair. The <b>field is the value source</b>: type a number and press Return (or click out) to commit, or use
/// the steppers or the arrow keys; either way the value is clamped to <see cref="Range"/> and the field snaps
/// back to the committed value.
/// </summary>
public sealed class SettingStepperRow : Decorator
{
    public const double FieldWidth = 52;
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(int), typeof(SettingStepperRow),
        new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged)
    );
    private readonly TextBlock titleText;
    private readonly TextBlock unitText;
    private readonly TextBox textField;
    /// <summary>
    /// Starts as the whole int range, so nothing is clamped until Range is set. Changing it does
    /// not re-clamp the current Value, and Value set directly or through a binding is stored as is;
    /// only Step and CommitDraft clamp.
    /// </summary>
    private ClosedRange<int> range;

    public SettingStepperRow()
    {
        titleText = TextStyles.Wrapping(TextStyles.Text(string.Empty, TextStyle.Body));
        unitText = TextStyles.Secondary(TextStyles.Text(string.Empty, TextStyle.Body));
        textField = new TextBox() { Width = FieldWidth, TextAlignment = TextAlignment.Right, VerticalContentAlignment = VerticalAlignment.Center };
        range = new ClosedRange<int>(int.MinValue, int.MaxValue);
        ThemePalette.Install();
        // Preview handling runs before the text box's own key processing; marking these keys
        // handled keeps Return and the arrow keys from reaching the box.
        textField.PreviewKeyDown += delegate (object _, KeyEventArgs arguments)
        {
            switch (arguments.Key)
            {
                case Key.Return: CommitDraft(); arguments.Handled = true; break;
                case Key.Up: Step(+1); arguments.Handled = true; break;
                case Key.Down: Step(-1); arguments.Handled = true; break;
            }
        };
        // Clicking or tabbing elsewhere commits the draft the same way Return does.
        textField.LostKeyboardFocus += delegate { CommitDraft(); };

        RepeatButton plus = StepperButton("chevron.up", "Increment", +1);
        RepeatButton minus = StepperButton("chevron.down", "Decrement", -1);

        StackPanel stepperPair = new StackPanel()
        {
            VerticalAlignment = VerticalAlignment.Center,
            Children = { plus, minus },
        };

        HStack controls = new HStack(6, textField, stepperPair, unitText);
        Grid.SetColumn(controls, 1);
        Grid grid = new Grid();

        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
        Border titleHost = new Border() { Child = titleText };
        titleHost.VerticalAlignment = VerticalAlignment.Center;
        grid.Children.Add(titleHost);
        grid.Children.Add(controls);
        Child = grid;
        textField.Text = Value.ToString(CultureInfo.CurrentCulture);
    }

    public SettingStepperRow(string title, int value, ClosedRange<int> range, string unit) : this()
    {
        Title = title; Range = range; Unit = unit; Value = value; textField.Text = value.ToString(
            CultureInfo.CurrentCulture
        );
    }

    public event EventHandler<int>? ValueChanged;

    public string Title { get => titleText.Text; set { titleText.Text = value; AutomationProperties.SetName(textField, value); } }
    public int Value { get => (int) GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public ClosedRange<int> Range { get => range; set => range = value; }
    public string Unit { get => unitText.Text; set => unitText.Text = value; }

    private RepeatButton StepperButton(string systemImage, string name, int delta)
    {
        RepeatButton button = new RepeatButton();
        button.Content = (new SymbolImage(systemImage, 8)).Secondary();
        button.SetResourceReference(FrameworkElement.StyleProperty, "StepperButtonStyle");
        // A RepeatButton keeps raising Click while held, so holding a stepper steps Value once per
        // repeat.
        button.Click += delegate { Step(delta); };
        AutomationProperties.SetName(button, name);
        return button;
    }

    private void Step(int delta)
    {
        Value = Clamp(Value + delta);
    }

    /// <summary>
    /// Example with range 1 to 10: 42 becomes Min(Max(42, 1), 10) = 10, and -3 becomes Min(Max(-3,
    /// 1), 10) = 1.
    /// </summary>
    private int Clamp(int value) => Math.Min(Math.Max(value, range.LowerBound), range.UpperBound);

    /// <summary>Reads the field, clamps, and re-syncs it to the committed <see cref="Value"/>.</summary>
    private void CommitDraft()
    {
        // NumberStyles.Integer accepts a leading sign and surrounding white space but no group
        // separators, so "1,000" fails to parse; text that fails leaves Value unchanged.
        if (int.TryParse(textField.Text.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out int parsed))
        {
            Value = Clamp(parsed);
        }
        // Needed even when Value did not change, since OnValueChanged only runs on a real change.
        // With Value already 10 and an upper bound of 10, typing 12 clamps to 10, and only this
        // line snaps the box from "12" back to "10". It also replaces text that failed to parse.
        textField.Text = Value.ToString(CultureInfo.CurrentCulture);
    }

    private static void OnValueChanged(DependencyObject element, DependencyPropertyChangedEventArgs arguments)
    {
        SettingStepperRow self = (SettingStepperRow) element;
        int value = (int) arguments.NewValue!;
        // Overwrites any uncommitted draft in the box with the new value.
        self.textField.Text = value.ToString(CultureInfo.CurrentCulture);
        self.ValueChanged?.Invoke(self, value);
    }
}
