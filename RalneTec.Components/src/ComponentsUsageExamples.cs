using System.Windows;
using System.Windows.Controls;
using RalneTec.ComponentModels;
using RalneTec.Components;

namespace RalneTec.Components;

/// <summary>Examples of the shared components in use.</summary>
internal sealed class ComponentsUsageExamples : ScrollViewer
{
    private readonly ToastCenter toasts = new();

    /// <summary>
    /// The toast centre is created with this view and shared by every demo in it.
    /// </summary>
    private void AddToastDemo() => toasts.Show("Shown");
}
