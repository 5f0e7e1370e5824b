namespace RalneTec.ComponentModels;

/// <summary>Platform neutral identities; each platform maps only the colors it uses to its own platform values.</summary>
public enum PaletteColor
{
    Blue,
    Purple,
    Teal,
    Brown,
    Yellow,
    Red,
    Pink,
    Indigo,
    Orange,
    Cyan,
    Mint,
    Green,
    SystemGray,
    RedOrange,
    Label,
    SecondaryLabel,
    TertiaryLabel,
    QuaternaryLabel,
    TertiaryFill,
    QuaternaryFill,
    UnemphasizedSelection,
    Separator,
    Accent,
    SidebarBackground,
    ContentBackground,
    ToastBackground,
    SegmentSelection
}
