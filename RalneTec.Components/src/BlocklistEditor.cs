using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// <summary>
/// A blocklist — a monospaced row per blocked term, each with a remove control — and
/// the add row above it.
/// An empty list shows a single row with the empty state, not
/// nothing.
/// </summary>
public sealed class BlocklistEditor : Decorator
{
    /// <summary>
    /// The field's placeholder, specified for the accessible name when the field is
    /// unlabeled.
    /// </summary>
    public const string PlaceholderText = "App name or window title to block";

    /// <summary>The blocked terms, rendered in order.</summary>
    public static readonly DependencyProperty TermsProperty =
        DependencyProperty.Register(
            nameof(Terms),
            typeof(IReadOnlyList<string>),
            typeof(BlocklistEditor),
            new PropertyMetadata(Array.Empty<string>(),
                (element, _) => ((BlocklistEditor)element).UpdateTerms()));

    private readonly TextBox textField = new()
    {
        VerticalContentAlignment = VerticalAlignment.Center,
    };
    private readonly SecondaryButton addButton;
    private readonly StackPanel termList = new();

    /// <summary>
    /// Creates an empty editor; the owner supplies the terms and handlers through
    /// properties.
    /// </summary>
    public BlocklistEditor()
    {
        // Installed before any palette brush is set on the children built below.
        ThemePalette.Install();
        // The field's accessible name is its placeholder when no label is shown.
        AutomationProperties.SetName(textField, PlaceholderText);

        addButton = new SecondaryButton("Add", SubmitDraft)
        {
            IsEnabled = false,
            Margin = new Thickness(8, 0, 0, 0),
        };
        // The Add control is enabled only while the trimmed draft is non-empty, so whitespace-only
        // text never looks submittable.
        textField.TextChanged += (_, _) => addButton.IsEnabled = TrimmedDraft.Length > 0;
        textField.KeyDown += (_, arguments) =>
        {
            // Enter submits like the Add control and is marked handled so the key goes no further.
            if (arguments.Key == Key.Enter)
            {
                SubmitDraft();
                arguments.Handled = true;
            }
        };
        Grid.SetColumn(addButton, 1);

        var addRow = new Grid { Margin = new Thickness(0, 0, 0, 8) };
        addRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        addRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        addRow.Children.Add(Placeholder.Wrap(textField, PlaceholderText, multiline: false));
        addRow.Children.Add(addButton);

        Child = new StackPanel
        {
            Children = { addRow, termList },
        };
        UpdateTerms();
    }

    /// <summary>Creates an editor for the given terms.</summary>
    public BlocklistEditor(
        IReadOnlyList<string> terms,
        Action<string> onAdd,
        Action<string> onRemove)
        : this()
    {
        Terms = terms;
        OnAdd = onAdd;
        OnRemove = onRemove;
    }

    /// <summary>The blocked terms — an app's name, or a window-title fragment.</summary>
    public IReadOnlyList<string> Terms
    {
        get => (IReadOnlyList<string>)GetValue(TermsProperty);
        set => SetValue(TermsProperty, value);
    }

    /// <summary>Adds a term; the settings page owns the terms.</summary>
    public Action<string>? OnAdd { get; set; }

    /// <summary>Removes a term.</summary>
    public Action<string>? OnRemove { get; set; }

    /// <summary>The draft field's text with surrounding whitespace removed.</summary>
    private string TrimmedDraft => textField.Text.Trim();

    private void SubmitDraft()
    {
        // Enter reaches this even when Add is disabled, so the empty check is repeated here rather
        // than relying on the control's state.
        var term = TrimmedDraft;
        if (term.Length == 0)
        {
            return;
        }
        // The field is cleared even when no add handler is set, so a draft is never submitted
        // twice by a repeated Enter.
        OnAdd?.Invoke(term);
        textField.Text = string.Empty;
    }

    /// <summary>
    /// Rebuilds every row from scratch; it runs on each change of Terms and once from the
    /// constructor so the empty state shows before any terms are set.
    /// </summary>
    private void UpdateTerms()
    {
        termList.Children.Clear();
        if (Terms.Count == 0)
        {
            // A divider precedes every row, including the empty-state row, so both states share
            // one layout.
            termList.Children.Add(Divider.Horizontal());
            var empty = TextStyles.Text("Nothing is blocked yet.", TextStyle.Body).SecondaryCaptionStyle();
            empty.Margin = new Thickness(0, 6, 0, 6);
            // The empty state is one row, not nothing.
            termList.Children.Add(empty);
            return;
        }

        foreach (var term in Terms)
        {
            termList.Children.Add(Divider.Horizontal());
            var label = TextStyles.Text(term, TextStyle.Body);
            label.FontFamily = TextStyles.MonospacedFontFamily;
            label.FontSize = 13;
            label.VerticalAlignment = VerticalAlignment.Center;
            // Blocked text may be longer than the panel — elide, never reshape the panel.
            label.TextTrimming = TextTrimming.CharacterEllipsis;

            // The handler captures this row's term, so removal reports the text as shown, even
            // when the list holds duplicates.
            var remove = new IconButton("minus.circle", $"Remove {term}", () => OnRemove?.Invoke(term));
            Grid.SetColumn(remove, 1);

            var row = new Grid { Margin = new Thickness(0, 6, 0, 6) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.Children.Add(label);
            row.Children.Add(remove);
            termList.Children.Add(row);
        }
    }
}
