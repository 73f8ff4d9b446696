namespace Jalronor.Sdk.Desktop.Welcome;

/// <summary>
/// The welcome the last run showed: its markup and the classes its root element carried.
/// </summary>
/// <param name="Html">The welcome's markup.</param>
/// <param name="RootClasses">The root element's classes, separated by white space.</param>
public sealed record LastWelcome(string Html, string RootClasses);
