/*
 * Playback requests; PlayPause is resolved to Play or Pause from the current session's status.
 */
namespace MediaAudioController;

internal enum MediaAction
{
    Play,
    Pause,
    PlayPause
}
