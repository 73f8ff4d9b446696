namespace Jalronor.Sdk.Composition.Development;

/// <summary>
/// Which build of the shared code is running.
/// </summary>
public static class BuildFlavor
{
    /// <summary>
    /// True in a Debug build, false in a Release build.
    /// </summary>
    public static bool IsDebug { get; } =
#if DEBUG
        true;
#else
        false;
#endif
}
