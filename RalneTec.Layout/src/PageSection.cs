/*
 * Stacks a section title above a content host with 10 units between them. Title reads and writes
 * the title element's text directly. Content is a dependency property whose change callback places
 * the element into the host.
 */
using System.Windows;

using System.Windows.Controls;

using RalneTec.Components;

namespace RalneTec.Layout;

/// <summary>
/// Title plus content group.
/// </summary>
public sealed class PageSection : Decorator
{
    private readonly SectionTitle title;
    public static readonly DependencyProperty ContentProperty = LayoutSlots.Register<PageSection>(nameof(Content), section => section.contentHost);
    private readonly Border contentHost = new();

    public PageSection() : this(string.Empty)
    {
    }

    public PageSection(string title, UIElement? content = null)
    {
        ThemePalette.Install();
        this.title = new SectionTitle(title);
        Child = new VStack(10, this.title, contentHost);
        // Passing null keeps the default null, so no change callback runs and the host stays
        // empty.
        Content = content;
    }

    public string Title { get => title.Text; set => title.Text = value; }
    public UIElement? Content { get => (UIElement?)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
}
