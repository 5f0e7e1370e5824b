namespace RalneTec.Components;

/// The built-in text styles. `Size` pins each to a point size, and `Headline` is the only one
/// that defaults to semibold.
public enum TextStyle { Title, Title2, Headline, Body, Callout, Subheadline, Caption, Caption2 }
