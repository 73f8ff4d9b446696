// Part of the Windows host stand-in: MAUI Essentials' platform part, which plain net10.0 leaves unimplemented,
// installed through Essentials' own internal SetCurrent/SetDefault. Settings: STUB_PICKED_FILE (the file the user
// picks; unset: the dialog is cancelled) and STUB_DISPLAY (the main display, e.g. 2560x1440@2; 1920x1080@1 unset).
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace WindowsHostStandIn;

/// <summary>Installs the stand-ins of Essentials' platform part.</summary>
internal static class HostEssentials
{
    /// <summary>The setting naming the file the user picks.</summary>
    public const string PickedFileSetting = "STUB_PICKED_FILE";

    /// <summary>The setting giving the main display.</summary>
    public const string DisplaySetting = "STUB_DISPLAY";

    /// <summary>Installs every stand-in.</summary>
    public static void Install()
    {
        Set(typeof(AppInfo), "SetCurrent", new EntryAppInfo());
        Set(typeof(FileSystem), "SetCurrent", new LocalFileSystem());
        Set(typeof(DeviceDisplay), "SetCurrent", new SettingDisplay());
        Set(typeof(FilePicker), "SetDefault", new SettingFilePicker());
        Set(typeof(Launcher), "SetDefault", new ShellLauncher());
        Set(typeof(SecureStorage), "SetDefault", new MemorySecureStorage());
    }

    private static void Set(Type facade, string setter, object implementation) =>
        facade.GetMethod(setter, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [implementation]);

    /// <summary>The entry assembly's name and version.</summary>
    private sealed class EntryAppInfo : IAppInfo
    {
        private static AssemblyName Entry => (Assembly.GetEntryAssembly() ?? typeof(HostEssentials).Assembly).GetName();

        public string PackageName => Entry.Name!;

        public string Name => Entry.Name!;

        public string VersionString => Version.ToString();

        public Version Version => Entry.Version ?? new Version(1, 0);

        public string BuildString => Version.Build.ToString(CultureInfo.InvariantCulture);

        public AppTheme RequestedTheme => AppTheme.Light;

        public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;

        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

        public void ShowSettingsUI() => throw new NotSupportedException();
    }

    /// <summary>The app's folders under the machine's local application data.</summary>
    private sealed class LocalFileSystem : IFileSystem
    {
        private static string Root => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppInfo.Current.PackageName);

        public string CacheDirectory => throw new NotSupportedException();

        public string AppDataDirectory => Path.Combine(Root, "Data");

        public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new NotSupportedException();

        public Task<bool> AppPackageFileExistsAsync(string filename) => throw new NotSupportedException();
    }

    /// <summary>The main display the setting gives.</summary>
    private sealed class SettingDisplay : IDeviceDisplay
    {
        public bool KeepScreenOn { get; set; }

        public DisplayInfo MainDisplayInfo
        {
            get
            {
                // "WIDTHxHEIGHT@DENSITY", in physical pixels.
                var parts = (Environment.GetEnvironmentVariable(DisplaySetting) is { Length: > 0 } setting ? setting : "1920x1080@1").Split('x', '@');
                return new DisplayInfo(
                    double.Parse(parts[0], CultureInfo.InvariantCulture),
                    double.Parse(parts[1], CultureInfo.InvariantCulture),
                    parts.Length > 2 ? double.Parse(parts[2], CultureInfo.InvariantCulture) : 1,
                    DisplayOrientation.Landscape,
                    DisplayRotation.Rotation0);
            }
        }

        public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged { add { } remove { } }
    }

    /// <summary>The user picks the file the setting names, or cancels without one.</summary>
    private sealed class SettingFilePicker : IFilePicker
    {
        public Task<FileResult?> PickAsync(PickOptions? options = null) =>
            Task.FromResult(Environment.GetEnvironmentVariable(PickedFileSetting) is { Length: > 0 } path ? new FileResult(path) : null);

        public Task<IEnumerable<FileResult>?> PickMultipleAsync(PickOptions? options = null) => throw new NotSupportedException();
    }

    /// <summary>Hands addresses to the system (here, xdg-open) as ShellExecute does on Windows.</summary>
    private sealed class ShellLauncher : ILauncher
    {
        public Task<bool> OpenAsync(Uri uri)
        {
            using var started = Process.Start(new ProcessStartInfo(uri.ToString()) { UseShellExecute = true });
            return Task.FromResult(started is not null);
        }

        public Task<bool> CanOpenAsync(Uri uri) => throw new NotSupportedException();

        public Task<bool> OpenAsync(OpenFileRequest request) => throw new NotSupportedException();

        public Task<bool> TryOpenAsync(Uri uri) => throw new NotSupportedException();
    }

    /// <summary>The secure storage, in this process's memory.</summary>
    private sealed class MemorySecureStorage : ISecureStorage
    {
        private readonly Dictionary<string, string> _kept = [];

        public Task<string?> GetAsync(string key)
        {
            lock (_kept)
            {
                return Task.FromResult(_kept.TryGetValue(key, out var value) ? value : null);
            }
        }

        public Task SetAsync(string key, string value)
        {
            lock (_kept)
            {
                _kept[key] = value;
            }

            return Task.CompletedTask;
        }

        public bool Remove(string key)
        {
            lock (_kept)
            {
                return _kept.Remove(key);
            }
        }

        public void RemoveAll()
        {
            lock (_kept)
            {
                _kept.Clear();
            }
        }
    }
}
