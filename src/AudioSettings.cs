using System.Text.Json;

namespace MediaAudioController;

/// <summary>
/// The devices to switch to on play and on pause; null means the current default device.
/// </summary>
internal sealed class AudioSettings
{
    private static string FilePath => Path.Combine(AppContext.BaseDirectory, "MediaAudioController.settings.json");

    public string? PlayDeviceId { get; set; }
    public string? PauseDeviceId { get; set; }

    public static AudioSettings Load() => File.Exists(FilePath)
        ? JsonSerializer.Deserialize<AudioSettings>(File.ReadAllText(FilePath)) ?? new AudioSettings()
        : new AudioSettings();

    public void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(this));
}
