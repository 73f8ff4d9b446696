namespace Jalronor.Sdk.Desktop.Links;

/// <summary>
/// Opens addresses outside the app, with the system's own handler.
/// </summary>
public interface IExternalLinks
{
    /// <summary>
    /// Opens <paramref name="address"/>.
    /// </summary>
    Task OpenAsync(Uri address, CancellationToken cancellationToken);
}
