/*
 * The first connection always launches and connects; later ones do so only when asked is true and
 * are otherwise destroyed.
 */
namespace Jalronor.Sdk.Desktop.Maui.Hosting;

internal sealed class SceneAdmission
{
    private bool _connected;

    public void Connect(bool asked, Action launch, Action destroy, Action connect)
    {
        var first = !_connected;

        _connected = true;

        if (!first && !asked)
        {
            destroy();
            return;
        }

        launch();
        connect();
    }
}
