using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Win32;
using RalneTec.Core;
using Windows.Media;
using Windows.Media.Control;

namespace RalneTec.Collection;

/// <summary>
/// The Windows side of the <see cref="ActivityLogger"/>: low-level keyboard and mouse hooks on their
/// own thread, lock and power notifications, the display power notification, and the foreground
/// window, caret and focused element, a browser's address bar, clipboard, screensaver, audio sessions
/// and video playing in media sessions polled on each <see cref="Read"/>. Presence notifications call
/// back at once, so they are stepped when they come.
/// </summary>
[SupportedOSPlatform("windows10.0.17763.0")]
internal sealed class WindowsReaders : IDisposable
{
    private const int KeyboardLowLevel = 13, MouseLowLevel = 14;
    private const int KeyDown = 0x100, SystemKeyDown = 0x104, Quit = 0x12;
    private const int MouseMove = 0x200, LeftDown = 0x201, LeftUp = 0x202, RightDown = 0x204, RightUp = 0x205,
        MiddleDown = 0x207, MiddleUp = 0x208, Wheel = 0x20A, HorizontalWheel = 0x20E;
    // Windows' default drag rectangle, in pixels either way.
    private const int DragThreshold = 4;
    private const uint ScreensaverRunningParameter = 0x72, PowerSettingChange = 0x8013, NotifyCallback = 2;
    private const int Render = 0, Capture = 1, ActiveDevices = 1, AllClassContexts = 0x17, ActiveSession = 1;
    private static readonly Guid consoleDisplayState = new("6FE69556-704A-47A0-8F24-C28D936FDA47");
    private static readonly Guid deviceEnumeratorClass = new("BCDE0395-E52F-467C-8E3D-C4579291692E");
    private static readonly Guid automationClass = new("FF48DBA4-60EF-4201-AA87-54103EEF594E");
    private const int Descendants = 4, ControlTypeProperty = 30003, ValueProperty = 30045;
    private const int EditControl = 50004, ImageControl = 50006, TextControl = 50020, CustomControl = 50025,
        DocumentControl = 50030, PaneControl = 50033;
    // The browsers of WindowsPurposeTableEntries, whose web content has its purpose by host, and Firefox.
    private static readonly HashSet<string> browsers = new(StringComparer.OrdinalIgnoreCase)
        { "chrome", "msedge", "brave", "Vivaldi", "Opera Internet Browser", "Opera", "firefox" };

    private readonly object gate = new();
    private readonly Action presenceChanged;
    private readonly List<EventKind> presence = [];
    private readonly HashSet<int> heldKeys = [];
    // The delegates handed to Windows live as long as the readers.
    private readonly HookProcedure keyboardHook, mouseHook;
    private readonly PowerCallback displayCallback;
    private readonly Thread hookThread;
    private uint hookThreadIdentifier;
    private nint displayRegistration;
    private int keyPresses, modifierPresses, clicks, drags, scrollTicks, charactersAdded;
    private double mouseDistance;
    private (int X, int Y)? lastPoint, pressPoint;
    private bool dragged;
    private uint clipboardSequence;
    private bool screensaverRunning;
    private bool displayOn = true;
    // The foreground window and title the host was read for, and that host.
    private nint hostWindow;
    private string? hostTitle, host;
    private GlobalSystemMediaTransportControlsSessionManager? mediaSessions;

    /// <summary>
    /// Installs every reader; <paramref name="presenceChanged"/> is called after each lock, power or
    /// display change.
    /// </summary>
    public WindowsReaders(Action presenceChanged)
    {
        this.presenceChanged = presenceChanged;
        keyboardHook = Keyboard;
        mouseHook = Mouse;
        displayCallback = Display;
        clipboardSequence = GetClipboardSequenceNumber();
        screensaverRunning = ScreensaverRunning();
        using var hooksReady = new ManualResetEventSlim();
        hookThread = new Thread(() => RunHooks(hooksReady)) { IsBackground = true, Name = "RalneTec input hooks" };
        hookThread.Start();
        hooksReady.Wait();
        SystemEvents.SessionSwitch += SessionSwitched;
        SystemEvents.PowerModeChanged += PowerModeChanged;
        var parameters = new SubscribeParameters { Callback = Marshal.GetFunctionPointerForDelegate(displayCallback) };
        var setting = consoleDisplayState;
        PowerSettingRegisterNotification(ref setting, NotifyCallback, ref parameters, out displayRegistration);
    }

    /// <summary>
    /// What was seen since the last reading; the counters and presence changes start again from nothing.
    /// </summary>
    public ActivityReading Read()
    {
        var window = GetForegroundWindow();
        var thread = GetWindowThreadProcessId(window, out var process);
        var info = new GuiThreadInfo { Size = Marshal.SizeOf<GuiThreadInfo>() };
        // The automation object is made on the reading thread, so no call crosses apartments.
        var automation = (IUIAutomation)Activator.CreateInstance(Type.GetTypeFromCLSID(automationClass)!)!;
        // A caret in the foreground thread means text has the focus; else the focused element tells.
        FocusedRole? role = window != 0 && GetGUIThreadInfo(thread, ref info)
            ? info.Caret != 0 ? FocusedRole.Text : Role(automation)
            : null;
        var title = new char[GetWindowTextLengthW(window) + 1];
        var length = GetWindowTextW(window, title, title.Length);
        var app = ProcessName(process);
        var text = new string(title, 0, length);
        if (window != hostWindow || text != hostTitle)
        {
            host = app is not null && browsers.Contains(app) ? Host(AddressBar(automation, window)) : null;
            (hostWindow, hostTitle) = (window, text);
        }
        var sequence = GetClipboardSequenceNumber();
        var screensaver = ScreensaverRunning();
        var media = Media();
        lock (gate)
        {
            if (screensaver != screensaverRunning)
                presence.Add(screensaver ? EventKind.ScreensaverStarted : EventKind.ScreensaverStopped);
            screensaverRunning = screensaver;
            var reading = new ActivityReading(
                window,
                app,
                text,
                role,
                host,
                keyPresses,
                modifierPresses,
                clicks,
                drags,
                scrollTicks,
                mouseDistance,
                sequence != clipboardSequence ? 1 : 0,
                charactersAdded,
                [.. presence],
                media);
            clipboardSequence = sequence;
            keyPresses = modifierPresses = clicks = drags = scrollTicks = charactersAdded = 0;
            mouseDistance = 0;
            presence.Clear();
            return reading;
        }
    }

    /// <summary>
    /// Removes the notifications and the hooks and ends the hook thread.
    /// </summary>
    public void Dispose()
    {
        SystemEvents.SessionSwitch -= SessionSwitched;
        SystemEvents.PowerModeChanged -= PowerModeChanged;
        PowerSettingUnregisterNotification(displayRegistration);
        PostThreadMessageW(hookThreadIdentifier, Quit, 0, 0);
        hookThread.Join();
    }

    private void RunHooks(ManualResetEventSlim ready)
    {
        hookThreadIdentifier = GetCurrentThreadId();
        // Peeking creates the thread's message queue, so the quit message posted by Dispose arrives.
        PeekMessageW(out var message, 0, 0, 0, 0);
        var module = GetModuleHandleW(null);
        var keyboard = SetWindowsHookExW(KeyboardLowLevel, keyboardHook, module, 0);
        var mouse = SetWindowsHookExW(MouseLowLevel, mouseHook, module, 0);
        ready.Set();
        // Low-level hooks are called through this thread's message loop.
        while (GetMessageW(out message, 0, 0, 0) > 0) { }
        UnhookWindowsHookEx(keyboard);
        UnhookWindowsHookEx(mouse);
    }

    /// <summary>
    /// Counts key and modifier presses, without auto-repeat; a printable key pressed with no Ctrl,
    /// Alt or Windows key held adds a character.
    /// </summary>
    private nint Keyboard(int code, nint message, nint data)
    {
        if (code >= 0)
        {
            var key = Marshal.ReadInt32(data);
            lock (gate)
            {
                if (message is KeyDown or SystemKeyDown)
                {
                    if (heldKeys.Add(key))
                    {
                        if (key is 0x10 or 0x11 or 0x12 or 0x5B or 0x5C or >= 0xA0 and <= 0xA5) modifierPresses++;
                        else
                        {
                            keyPresses++;
                            var printable = key is 0x0D or 0x20 or >= 0x30 and <= 0x39 or >= 0x41 and <= 0x5A
                                or >= 0x60 and <= 0x6F or >= 0xBA and <= 0xC0 or >= 0xDB and <= 0xDF or 0xE2;
                            if (printable && !heldKeys.Any(held => held is 0x11 or 0x12 or 0x5B or 0x5C or >= 0xA2 and <= 0xA5))
                                charactersAdded++;
                        }
                    }
                }
                else heldKeys.Remove(key);
            }
        }
        return CallNextHookEx(0, code, message, data);
    }

    /// <summary>
    /// Counts mouse distance, scroll ticks (one per notch), and each press as a click, or as a drag
    /// once it moves past the drag threshold.
    /// </summary>
    private nint Mouse(int code, nint message, nint data)
    {
        if (code >= 0)
        {
            var point = (X: Marshal.ReadInt32(data), Y: Marshal.ReadInt32(data, 4));
            lock (gate)
            {
                switch ((int)message)
                {
                    case MouseMove:
                        if (lastPoint is { } last) mouseDistance += Math.Sqrt(Math.Pow(point.X - last.X, 2) + Math.Pow(point.Y - last.Y, 2));
                        if (pressPoint is { } press && !dragged
                            && (Math.Abs(point.X - press.X) > DragThreshold || Math.Abs(point.Y - press.Y) > DragThreshold))
                        {
                            dragged = true;
                            drags++;
                        }
                        break;
                    case LeftDown or RightDown or MiddleDown:
                        pressPoint = point;
                        dragged = false;
                        break;
                    case LeftUp or RightUp or MiddleUp:
                        if (pressPoint is not null && !dragged) clicks++;
                        pressPoint = null;
                        break;
                    case Wheel or HorizontalWheel:
                        scrollTicks += Math.Max(1, Math.Abs((short)(Marshal.ReadInt32(data, 8) >> 16)) / 120);
                        break;
                }
                lastPoint = point;
            }
        }
        return CallNextHookEx(0, code, message, data);
    }

    private void SessionSwitched(object sender, SessionSwitchEventArgs arguments) =>
        Note(arguments.Reason switch
        {
            SessionSwitchReason.SessionLock => EventKind.ScreenLocked,
            SessionSwitchReason.SessionUnlock => EventKind.ScreenUnlocked,
            _ => null,
        });

    private void PowerModeChanged(object sender, PowerModeChangedEventArgs arguments) =>
        Note(arguments.Mode switch
        {
            PowerModes.Suspend => EventKind.Slept,
            PowerModes.Resume => EventKind.Woke,
            _ => null,
        });

    /// <summary>
    /// The console display state: 0 off, 1 on, 2 dimmed (still on). Only changes are noted, so the
    /// state sent on registering adds nothing while the display is on.
    /// </summary>
    private uint Display(nint context, uint type, nint setting)
    {
        if (type != PowerSettingChange) return 0;
        var on = Marshal.ReadInt32(setting, 20) != 0;
        lock (gate)
        {
            if (on == displayOn) return 0;
            displayOn = on;
        }
        Note(on ? EventKind.DisplayWoke : EventKind.DisplaySlept);
        return 0;
    }

    private void Note(EventKind? kind)
    {
        if (kind is not { } observed) return;
        lock (gate) presence.Add(observed);
        presenceChanged();
    }

    private static bool ScreensaverRunning() =>
        SystemParametersInfoW(ScreensaverRunningParameter, 0, out var running, 0) && running != 0;

    private static string? ProcessName(int process)
    {
        if (process == 0) return null;
        try
        {
            using var running = Process.GetProcessById(process);
            return running.ProcessName;
        }
        catch (ArgumentException)
        {
            // The process has already exited.
            return null;
        }
    }

    /// <summary>
    /// The focused element's role by its control type: an edit is text, a document, text, image, pane
    /// or custom element is content, any other is a control; none when nothing has the focus.
    /// </summary>
    private static FocusedRole Role(IUIAutomation automation)
    {
        if (automation.GetFocusedElement(out var element) != 0 || element is null) return FocusedRole.None;
        element.GetCurrentPropertyValue(ControlTypeProperty, out var type);
        return type switch
        {
            EditControl => FocusedRole.Text,
            DocumentControl or TextControl or ImageControl or PaneControl or CustomControl => FocusedRole.Content,
            _ => FocusedRole.Control,
        };
    }

    /// <summary>
    /// The value of the window's first edit, which in a browser is its address bar.
    /// </summary>
    private static string? AddressBar(IUIAutomation automation, nint window)
    {
        automation.ElementFromHandle(window, out var browser);
        automation.CreatePropertyCondition(ControlTypeProperty, EditControl, out var isEdit);
        browser.FindFirst(Descendants, isEdit, out var edit);
        object? value = null;
        edit?.GetCurrentPropertyValue(ValueProperty, out value);
        return value as string;
    }

    /// <summary>
    /// The host of an address, read as https when it has no scheme; null when it is no URL.
    /// </summary>
    private static string? Host(string? address) =>
        !string.IsNullOrWhiteSpace(address)
            && Uri.TryCreate(address.Contains("://") ? address : "https://" + address, UriKind.Absolute, out var uri)
            && uri.Host.Length > 0
            ? uri.Host
            : null;

    /// <summary>
    /// Each app with an active Core Audio session on an output or input device, and each app whose
    /// media session is playing video. The device enumerator is made on the reading thread, so no
    /// call crosses apartments; the media session manager is requested once.
    /// </summary>
    private List<(MediaStream Stream, string App)> Media()
    {
        var playing = new List<(MediaStream Stream, string App)>();
        var devices = (IMMDeviceEnumerator)Activator.CreateInstance(Type.GetTypeFromCLSID(deviceEnumeratorClass)!)!;
        foreach (var (flow, stream) in new[] { (Render, MediaStream.AudioOutput), (Capture, MediaStream.AudioInput) })
        {
            devices.EnumAudioEndpoints(flow, ActiveDevices, out var collection);
            collection.GetCount(out var deviceCount);
            for (var index = 0; index < deviceCount; index++)
            {
                collection.Item(index, out var device);
                var manager = typeof(IAudioSessionManager2).GUID;
                device.Activate(ref manager, AllClassContexts, 0, out var activated);
                ((IAudioSessionManager2)activated).GetSessionEnumerator(out var sessions);
                sessions.GetCount(out var sessionCount);
                for (var position = 0; position < sessionCount; position++)
                {
                    sessions.GetSession(position, out var control);
                    control.GetState(out var state);
                    control.GetProcessId(out var process);
                    if (state == ActiveSession && ProcessName(process) is { } app) playing.Add((stream, app));
                }
            }
        }
        mediaSessions ??= GlobalSystemMediaTransportControlsSessionManager.RequestAsync().GetAwaiter().GetResult();
        foreach (var session in mediaSessions.GetSessions())
        {
            var playback = session.GetPlaybackInfo();
            if (playback.PlaybackStatus == GlobalSystemMediaTransportControlsSessionPlaybackStatus.Playing
                && playback.PlaybackType == MediaPlaybackType.Video)
                playing.Add((MediaStream.Video, SessionApp(session.SourceAppUserModelId)));
        }
        return playing;
    }

    /// <summary>
    /// A media session's app: its app user model identifier without ".exe", named as the running
    /// process of that name is, so it equals the app names of focus and audio sessions.
    /// </summary>
    private static string SessionApp(string identifier)
    {
        var name = identifier.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? identifier[..^4] : identifier;
        var running = Process.GetProcessesByName(name);
        var app = running.FirstOrDefault()?.ProcessName ?? name;
        foreach (var process in running) process.Dispose();
        return app;
    }

    private delegate nint HookProcedure(int code, nint message, nint data);
    private delegate uint PowerCallback(nint context, uint type, nint setting);

    [StructLayout(LayoutKind.Sequential)]
    private struct SubscribeParameters
    {
        public nint Callback;
        public nint Context;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct GuiThreadInfo
    {
        public int Size, Flags;
        public nint Active, Focus, Capture, MenuOwner, MoveSize, Caret;
        public int Left, Top, Right, Bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct Message
    {
        public nint Window;
        public uint Kind;
        public nuint WordParameter;
        public nint LongParameter;
        public uint Time;
        public int X, Y, Private;
    }

    [DllImport("user32.dll")] private static extern nint GetForegroundWindow();
    [DllImport("user32.dll")] private static extern int GetWindowThreadProcessId(nint window, out int process);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int GetWindowTextLengthW(nint window);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int GetWindowTextW(nint window, char[] text, int count);
    [DllImport("user32.dll")] private static extern bool GetGUIThreadInfo(int thread, ref GuiThreadInfo info);
    [DllImport("user32.dll")] private static extern uint GetClipboardSequenceNumber();
    [DllImport("user32.dll")] private static extern bool SystemParametersInfoW(uint action, uint parameter, out int value, uint flags);
    [DllImport("user32.dll")] private static extern nint SetWindowsHookExW(int hook, HookProcedure procedure, nint module, uint thread);
    [DllImport("user32.dll")] private static extern bool UnhookWindowsHookEx(nint hook);
    [DllImport("user32.dll")] private static extern nint CallNextHookEx(nint hook, int code, nint message, nint data);
    [DllImport("user32.dll")] private static extern bool PeekMessageW(out Message message, nint window, uint first, uint last, uint remove);
    [DllImport("user32.dll")] private static extern int GetMessageW(out Message message, nint window, uint first, uint last);
    [DllImport("user32.dll")] private static extern bool PostThreadMessageW(uint thread, int message, nuint wordParameter, nint longParameter);
    [DllImport("kernel32.dll")] private static extern uint GetCurrentThreadId();
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)] private static extern nint GetModuleHandleW(string? module);
    [DllImport("powrprof.dll")] private static extern uint PowerSettingRegisterNotification(ref Guid setting, uint flags, ref SubscribeParameters recipient, out nint registration);
    [DllImport("powrprof.dll")] private static extern uint PowerSettingUnregisterNotification(nint registration);

    [ComImport, Guid("30CBE57D-D9D0-452A-AB13-7AC5AC4825EE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IUIAutomation
    {
        // The methods not called hold their places in the table.
        void CompareElements();
        void CompareRuntimeIds();
        void GetRootElement();
        void ElementFromHandle(nint window, out IUIAutomationElement element);
        void ElementFromPoint();
        [PreserveSig] int GetFocusedElement(out IUIAutomationElement? element);
        void GetRootElementBuildCache();
        void ElementFromHandleBuildCache();
        void ElementFromPointBuildCache();
        void GetFocusedElementBuildCache();
        void CreateTreeWalker();
        void GetControlViewWalker();
        void GetContentViewWalker();
        void GetRawViewWalker();
        void GetRawViewCondition();
        void GetControlViewCondition();
        void GetContentViewCondition();
        void CreateCacheRequest();
        void CreateTrueCondition();
        void CreateFalseCondition();
        void CreatePropertyCondition(int property, [MarshalAs(UnmanagedType.Struct)] object value, out IUIAutomationCondition condition);
    }

    [ComImport, Guid("D22108AA-8AC5-49A5-837B-37BBB3D7591E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IUIAutomationElement
    {
        // The methods not called hold their places in the table.
        void SetFocus();
        void GetRuntimeId();
        void FindFirst(int scope, IUIAutomationCondition condition, out IUIAutomationElement? found);
        void FindAll();
        void FindFirstBuildCache();
        void FindAllBuildCache();
        void BuildUpdatedCache();
        void GetCurrentPropertyValue(int property, [MarshalAs(UnmanagedType.Struct)] out object? value);
    }

    [ComImport, Guid("352FFBA8-0973-437C-A61F-F64CAFD81DF9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IUIAutomationCondition
    {
    }

    [ComImport, Guid("A95664D2-9614-4F35-A746-DE8DB63617E6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IMMDeviceEnumerator
    {
        void EnumAudioEndpoints(int flow, int states, out IMMDeviceCollection devices);
    }

    [ComImport, Guid("0BD7A1BE-7A1A-44DB-8397-CC5392387B5E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IMMDeviceCollection
    {
        void GetCount(out int count);
        void Item(int index, out IMMDevice device);
    }

    [ComImport, Guid("D666063F-1587-4E43-81F1-B948E807363F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IMMDevice
    {
        void Activate(ref Guid interfaceIdentifier, int classContext, nint parameters, [MarshalAs(UnmanagedType.IUnknown)] out object activated);
    }

    [ComImport, Guid("77AA99A0-1BD6-484F-8BC7-2C654C9A9B6F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IAudioSessionManager2
    {
        // IAudioSessionManager's two methods hold their places in the table; they are not called.
        void GetAudioSessionControl();
        void GetSimpleAudioVolume();
        void GetSessionEnumerator(out IAudioSessionEnumerator sessions);
    }

    [ComImport, Guid("E2F5BB11-0570-40CA-ACDD-3AA01277DEE8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IAudioSessionEnumerator
    {
        void GetCount(out int count);
        void GetSession(int index, out IAudioSessionControl2 session);
    }

    [ComImport, Guid("BFB7FF88-7239-4FC9-8FA2-07C950BE9C6D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IAudioSessionControl2
    {
        void GetState(out int state);
        // The methods between hold their places in the table; they are not called.
        void GetDisplayName();
        void SetDisplayName();
        void GetIconPath();
        void SetIconPath();
        void GetGroupingParam();
        void SetGroupingParam();
        void RegisterAudioSessionNotification();
        void UnregisterAudioSessionNotification();
        void GetSessionIdentifier();
        void GetSessionInstanceIdentifier();
        void GetProcessId(out int process);
    }
}
