namespace Jalronor.Sdk.Desktop.Windows;

/// <summary>
/// A window's id, numbered from 1 in the order the windows opened.
/// </summary>
/// <param name="Number">The window's number.</param>
public readonly record struct DesktopWindowId(int Number);
