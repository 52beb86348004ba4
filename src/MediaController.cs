/*
 * Switches the default audio output around pausing or playing the system's current media session.
 * ExecuteAsync reads the session and its status once, turns a PlayPause request into Play or
 * Pause, and then picks the play or pause device from the settings. A pause stops playback and
 * waits for confirmation before the output changes. A play changes the output first and then
 * starts the session. Failures are raised as InvalidOperationException, which Program reports.
 */
using Windows.Media.Control;

namespace MediaAudioController;

internal static class MediaController
{
    public static async Task ExecuteAsync(MediaAction action, AudioSettings settings)
    {
        var manager = await GlobalSystemMediaTransportControlsSessionManager.RequestAsync();
        var session = manager.GetCurrentSession();
        var status  = session?.GetPlaybackInfo().PlaybackStatus;

        if (action == MediaAction.PlayPause)
        {
            // A missing session maps to Play, Playing to Pause, and Paused or Stopped to Play; any
            // other status, such as Changing, throws instead.
            action = status switch
            {
                null => MediaAction.Play,
                GlobalSystemMediaTransportControlsSessionPlaybackStatus.Playing  => MediaAction.Pause,
                GlobalSystemMediaTransportControlsSessionPlaybackStatus.Paused or
                GlobalSystemMediaTransportControlsSessionPlaybackStatus.Stopped  => MediaAction.Play,
                _ => throw new InvalidOperationException($"Cannot toggle media playback in state {status}.")
            };
        }

        var devices = AudioDevices.GetActiveDevices();
        var preferredDeviceId = action == MediaAction.Play
            ? settings.PlayDeviceId
            : settings.PauseDeviceId;
        // A null result stops the method before playback or the output has been touched.
        var targetDevice = devices.Resolve(preferredDeviceId) ??
            throw new InvalidOperationException("No active default audio output device is available.");

        // Pausing first means the output changes only after playback has stopped; if PauseAsync
        // throws, SetDefault is never reached.
        if (action == MediaAction.Pause)
        {
            // With no session, or one that is already paused or stopped, the pause is skipped but
            // the output still changes.
            if (session is not null &&
                status is not (GlobalSystemMediaTransportControlsSessionPlaybackStatus.Paused or
                               GlobalSystemMediaTransportControlsSessionPlaybackStatus.Stopped))
            {
                await PauseAsync(session);
            }

            AudioDevices.SetDefault(targetDevice.Id);
        }
        else
        {
            // A session that is already Playing is left alone; if TryPlayAsync returns false, the
            // output stays changed and the message says so.
            AudioDevices.SetDefault(targetDevice.Id);

            if (session is not null && status != GlobalSystemMediaTransportControlsSessionPlaybackStatus.Playing &&
                !await session.TryPlayAsync())
            {
                throw new InvalidOperationException(
                    "The audio output was changed, but the media session could not be started.");
            }
        }
    }

    private static async Task PauseAsync(GlobalSystemMediaTransportControlsSession session)
    {
        // RunContinuationsAsynchronously keeps the awaiting code from running inline on the event
        // thread that calls TrySetResult.
        var paused = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // Subscribing before TryPauseAsync means a status change raised during that call is not
        // missed.
        session.PlaybackInfoChanged += OnPlaybackInfoChanged;

        try
        {
            if (!await session.TryPauseAsync())
                throw new InvalidOperationException(
                    "The media session could not be paused; the audio output was not changed.");

            // Catches a session that is already paused by now, because no further event may fire
            // in that case.
            CheckStatus();
            await paused.Task.WaitAsync(TimeSpan.FromSeconds(5));
        }
        catch (TimeoutException ex)
        {
            throw new InvalidOperationException(
                "The media session did not confirm that playback paused; the audio output was not changed.", ex);
        }
        finally
        {
            session.PlaybackInfoChanged -= OnPlaybackInfoChanged;
        }

        void CheckStatus()
        {
            var status = session.GetPlaybackInfo().PlaybackStatus;
            // TrySetResult ignores repeat calls, so the direct check and the event handler can
            // both complete it.
            if (status is GlobalSystemMediaTransportControlsSessionPlaybackStatus.Paused or
                GlobalSystemMediaTransportControlsSessionPlaybackStatus.Stopped)
                paused.TrySetResult();
        }

        void OnPlaybackInfoChanged(GlobalSystemMediaTransportControlsSession sender,
            PlaybackInfoChangedEventArgs args) => CheckStatus();
    }
}
