using System;
using System.ComponentModel;
using System.Windows.Controls;
using RalneTec.Components;

namespace RalneTec.Pages;

/// <summary>
/// The shared shape of a page: a <see cref="Decorator"/> that installs the theme, observes a page model while it's on screen, and re-syncs its UI.
/// </summary>
public abstract class PageView : Decorator
{
    readonly INotifyPropertyChanged model;
    bool isObserving;

    protected PageView(INotifyPropertyChanged model)
    {
        ThemePalette.Install();
        this.model = model;
        // WPF can raise Loaded and Unloaded more than once. Appear and Disappear guard on
        // isObserving so the handler is never added twice.
        Loaded += (_, _) => Appear();
        Unloaded += (_, _) => Disappear();
    }

    /// <summary>Rebuild this page's UI from its model's current state.</summary>
    protected abstract void Update();

    /// <summary>Called after the page appears on screen with its model observed. For page-specific did-appear work (e.g. loading fresh data); the base appear/disappear handling still runs.</summary>
    protected virtual void PageDidAppear() { }

    /// <summary>Called after the page leaves the screen and its model is no longer observed. For page-specific did-disappear work (e.g. discarding unsaved input); the base teardown still runs.</summary>
    protected virtual void PageDidDisappear() { }

    void Appear()
    {
        if (isObserving)
        {
            return;
        }
        isObserving = true;
        // The model is observed only while the page is on screen. Unsubscribing on unload drops
        // the model's reference to this page.
        model.PropertyChanged += OnModelChanged;
        // Catch up on any changes made while the page was not observing.
        Update();
        PageDidAppear();
    }

    void Disappear()
    {
        if (!isObserving)
        {
            return;
        }
        isObserving = false;
        model.PropertyChanged -= OnModelChanged;
        PageDidDisappear();
    }

    /// <summary>
    /// Any property change, whatever its name, triggers a full Update.
    /// </summary>
    void OnModelChanged(object? sender, PropertyChangedEventArgs arguments)
    {
        // PropertyChanged may be raised off the UI thread. In that case Update is queued on the
        // dispatcher and runs later.
        if (Dispatcher.CheckAccess())
        {
            Update();
        }
        else
        {
            Dispatcher.BeginInvoke((Action)Update);
        }
    }
}
