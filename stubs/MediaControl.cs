// Stand-in for Windows' system media transport controls (Windows.Media.Control), which exist only on
// Windows: the current media session is the file media-session.json beside the program.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Windows.Media.Control;

public enum GlobalSystemMediaTransportControlsSessionPlaybackStatus { Closed, Opened, Changing, Stopped, Playing, Paused }

public sealed class PlaybackInfoChangedEventArgs { }

public sealed class GlobalSystemMediaTransportControlsSessionPlaybackInfo(
    GlobalSystemMediaTransportControlsSessionPlaybackStatus playbackStatus)
{
    public GlobalSystemMediaTransportControlsSessionPlaybackStatus PlaybackStatus { get; } = playbackStatus;
}

public sealed class GlobalSystemMediaTransportControlsSessionManager
{
    internal static string FilePath => Path.Combine(AppContext.BaseDirectory, "media-session.json");

    public static Task<GlobalSystemMediaTransportControlsSessionManager> RequestAsync() => Task.FromResult(
        new GlobalSystemMediaTransportControlsSessionManager());

    // No file means that no player has a session.
    public GlobalSystemMediaTransportControlsSession? GetCurrentSession() => File.Exists(FilePath)
        ? JsonSerializer.Deserialize<GlobalSystemMediaTransportControlsSession>(File.ReadAllText(FilePath))
        : null;
}

public sealed class GlobalSystemMediaTransportControlsSession
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public GlobalSystemMediaTransportControlsSessionPlaybackStatus Status { get; set; }
    public bool CanPlay { get; set; }
    public bool CanPause { get; set; }

    public event Action<GlobalSystemMediaTransportControlsSession, PlaybackInfoChangedEventArgs>? PlaybackInfoChanged;

    public GlobalSystemMediaTransportControlsSessionPlaybackInfo GetPlaybackInfo() => new(Status);

    public Task<bool> TryPlayAsync() =>
        Task.FromResult(CanPlay && Change(GlobalSystemMediaTransportControlsSessionPlaybackStatus.Playing));

    public Task<bool> TryPauseAsync() =>
        Task.FromResult(CanPause && Change(GlobalSystemMediaTransportControlsSessionPlaybackStatus.Paused));

    /// <summary>
    /// Here an accepted request sets the status, rewrites the session file and raises
    /// PlaybackInfoChanged at once, before the task completes. On Windows the player is only asked,
    /// and its new status arrives later through that event.
    /// </summary>
    private bool Change(GlobalSystemMediaTransportControlsSessionPlaybackStatus status)
    {
        Status = status;
        File.WriteAllText(GlobalSystemMediaTransportControlsSessionManager.FilePath, JsonSerializer.Serialize(this));
        PlaybackInfoChanged?.Invoke(this, new PlaybackInfoChangedEventArgs());
        return true;
    }
}
