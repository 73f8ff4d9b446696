// Stand-in for WinRT's save picker (Windows.Storage.Pickers): it picks
// <folder of the STUB_SAVE_FOLDER setting>/<SuggestedFileName><first choice's extension>, and cancels when the setting
// is unset, as a user closing the dialog would.
using Windows.Storage;

namespace Windows.Storage.Pickers
{
    /// <summary>The system's dialog asking where to save a file.</summary>
    public sealed class FileSavePicker
    {
        /// <summary>The setting naming the folder the stand-in's user saves in.</summary>
        public const string FolderSetting = "STUB_SAVE_FOLDER";

        /// <summary>The name the dialog suggests, without extension.</summary>
        public string SuggestedFileName { get; set; } = "";

        /// <summary>The kinds offered, by label, each with its extensions.</summary>
        public IDictionary<string, IList<string>> FileTypeChoices { get; } = new Dictionary<string, IList<string>>();

        /// <summary>The file picked; null when cancelled.</summary>
        public Task<StorageFile?> PickSaveFileAsync()
        {
            if (Environment.GetEnvironmentVariable(FolderSetting) is not { Length: > 0 } folder)
            {
                return Task.FromResult<StorageFile?>(null);
            }

            // The "." choice stands for no extension at all.
            var extension = FileTypeChoices.Values.FirstOrDefault()?.FirstOrDefault() is { } first && first != "." ? first : "";
            return Task.FromResult<StorageFile?>(new StorageFile(Path.Combine(folder, SuggestedFileName + extension)));
        }
    }
}

namespace Windows.Storage
{
    /// <summary>A file picked.</summary>
    /// <param name="Path">The file's full path.</param>
    public sealed record StorageFile(string Path);
}
