namespace RalneTec.Components;

/// The UI component library's module name.
public static class ComponentsModule
{
    /// <summary>
    /// Kept constant so it can be used wherever a compile-time name is needed.
    /// </summary>
    public const string Name = "Components";
}
