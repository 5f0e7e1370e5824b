using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace RalneTec.Components;

/// <summary>
/// A captioned drop-down menu over a fixed list of options. Picking an option raises
/// <see cref="SelectionChanged"/>; setting <see cref="Selection"/> in code does not.
/// </summary>
public sealed class MenuPicker<T> : Decorator
{
    private readonly IReadOnlyList<T> options;
    private readonly ComboBox menu = new() { FontSize = 12, VerticalAlignment = VerticalAlignment.Center };
    private T selection = default!;
    /// <summary>Set while <see cref="Selection"/> moves the menu, so that move is not taken for a pick.</summary>
    private bool isSyncing;

    public MenuPicker(string title, IReadOnlyList<T> options, T selection, Func<T, string> optionTitle)
    {
        ThemePalette.Install();
        this.options = options;
        foreach (var option in options) menu.Items.Add(optionTitle(option));
        AutomationProperties.SetName(menu, title);
        menu.SelectionChanged += (_, _) =>
        {
            if (isSyncing || menu.SelectedIndex < 0) return;
            this.selection = options[menu.SelectedIndex];
            SelectionChanged?.Invoke(this, this.selection);
        };
        Selection = selection;
        Child = new HStack(6, TextStyles.Text(title, TextStyle.Caption).Secondary(), menu);
    }

    public event EventHandler<T>? SelectionChanged;

    /// <summary>The chosen option; a value not among the options leaves the menu blank.</summary>
    public T Selection
    {
        get => selection;
        set
        {
            selection = value;
            isSyncing = true;
            menu.SelectedIndex = options.ToList().IndexOf(value);
            isSyncing = false;
        }
    }
}
