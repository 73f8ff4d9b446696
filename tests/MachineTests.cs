/*
 * Checks the services that AddDesktopMauiMachine registers on a hosted app: the Debug data folder
 * and in-memory secrets, the release stores backed by MAUI, the file dialogs, the file viewer and
 * external links. The tests set STUB_PICKED_FILE and STUB_SAVE_FOLDER to choose what the pickers
 * answer, and clear them in finally blocks so that later tests get no pick. Programs that the
 * viewer and the links start are found through PATH, which HostedApp's static constructor prefixes
 * with stubs/bin.
 */
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Desktop.Maui.Storage;
using Jalronor.Sdk.Desktop.Preview;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Maui.Storage;
using Xunit;

namespace Jalronor.Sdk.Desktop.Maui.Tests;

/// <summary>
/// The machine's services as AddDesktopMauiMachine registers them, on the host.
/// </summary>
public sealed class MachineTests
{
    [Fact]
    public void ADebugBuildKeepsItsDataInAFolderOfItsBuildAndItsSecretsInMemory()
    {
        using var app = HostedApp.Start();

        var folder = app.Get<IAppDataFolder>().Path;
        // "Tests" is the ApplicationId that HostedApp.Start gives the Debug place, and its folders
        // sit under the test's own folder.
        Assert.StartsWith(Path.Combine(app.Folder, "Tests", "builds"), folder);
        Assert.True(Directory.Exists(folder));
        // A DebugBuildAppDataFolder built with the same folder, id and build name gives the same
        // path, so a test can find this data before the app starts.
        Assert.Equal(new DebugBuildAppDataFolder(app.Folder, "Tests", "build").Path, folder);

        var secrets = app.Get<ISecretStore>();
        Assert.IsType<InMemorySecretStore>(secrets);
        // WriteReadDelete answers null only when the delete removed the secret.
        Assert.Null(WriteReadDelete(secrets));
    }

    [Fact]
    public void TheReleaseStoresGoThroughMaui()
    {
        using var app = HostedApp.Start();

        Assert.Null(WriteReadDelete(new MauiSecretStore(SecureStorage.Default)));
        // The release folder exists once its Path has been read, although the test never creates
        // it.
        var folder = new MauiAppDataFolder(() => Path.Combine(app.Folder, "release")).Path;
        Assert.True(Directory.Exists(folder));
    }

    [Fact]
    public void AFileIsOpenedOnlyWhenItIsOfAKindAsked()
    {
        using var app = HostedApp.Start();
        var dialogs = app.Get<IFileDialogs>();
        var picture = Path.Combine(app.Folder, "Picture.PNG");

        // The upper-case extension shows that matching ignores case; the picked file does not need
        // to exist.
        Environment.SetEnvironmentVariable("STUB_PICKED_FILE", picture);
        try
        {
            Assert.Equal(picture, app.Await(dialogs.OpenAsync([new FileKind(".png")], default)));
            Assert.Equal(picture, app.Await(dialogs.OpenAsync([FileKind.Any], default)));
            // Neither .txt nor .md covers the pick, so the answer is null even though a file was
            // picked.
            Assert.Null(app.Await(dialogs.OpenAsync([new FileKind(".txt", ".md")], default)));
        }
        finally
        {
            Environment.SetEnvironmentVariable("STUB_PICKED_FILE", null);
        }

        // With the variable cleared the picker picks nothing, and the answer is null.
        Assert.Null(app.Await(dialogs.OpenAsync([new FileKind(".png")], default)));
    }

    [Fact]
    public void AFileIsSavedWhereThePickerPutsItAndNowhereWhenCancelled()
    {
        using var app = HostedApp.Start();
        var dialogs = app.Get<IFileDialogs>();

        // With no save folder set the save is cancelled: the answer is null and the write
        // callback, which throws, never runs.
        Assert.Null(app.Await(dialogs.SaveAsync("report.txt", (_, _) => throw new InvalidOperationException("written"), default)));

        Environment.SetEnvironmentVariable("STUB_SAVE_FOLDER", app.Folder);
        try
        {
            var saved = app.Await(dialogs.SaveAsync("report.txt", (stream, token) => stream.WriteAsync("saved"u8.ToArray(), token).AsTask(), default));
            // The file is saved in the chosen folder under the suggested name.
            Assert.Equal(Path.Combine(app.Folder, "report.txt"), saved);
            Assert.Equal("saved", File.ReadAllText(saved!));
        }
        finally
        {
            Environment.SetEnvironmentVariable("STUB_SAVE_FOLDER", null);
        }
    }

    [Fact]
    public void AFileIsRevealedAndOpenedThroughTheSystemUnlessItIsGone()
    {
        using var app = HostedApp.Start();
        var viewer = app.Get<IFileViewer>();
        var file = Path.Combine(app.Folder, "kept.txt");
        File.WriteAllText(file, "kept");

        Assert.Equal(FileManager.Windows, viewer.Manager);
        // Revealing and opening an existing file complete without an exception.
        app.Await(viewer.RevealAsync(file, default));
        app.Await(viewer.OpenAsync(file, default));
        File.Delete(file);
        // Once the file is deleted, opening it throws FileNotFoundException with the path as its
        // FileName.
        var gone = Assert.Throws<FileNotFoundException>(() => app.Await(viewer.OpenAsync(file, default)));
        Assert.Equal(file, gone.FileName);
    }

    [Fact]
    public void ALinkIsHandedToTheSystem()
    {
        using var app = HostedApp.Start();

        // Handing a link to the system completes without an exception.
        app.Await(app.Get<IExternalLinks>().OpenAsync(new Uri("https://example.org/page"), default));
    }

    /// <summary>Writes, reads back, deletes and reads again; answers the last read.</summary>
    private static string? WriteReadDelete(ISecretStore secrets)
    {
        secrets.WriteAsync("token", "secret", default).GetAwaiter().GetResult();
        Assert.Equal("secret", secrets.ReadAsync("token", default).GetAwaiter().GetResult());
        secrets.DeleteAsync("token", default).GetAwaiter().GetResult();
        return secrets.ReadAsync("token", default).GetAwaiter().GetResult();
    }
}
