/*
 * Parses command-line switches and then either runs one media action without a window or opens the
 * main window. With -silent an action is required, and ExecuteAsync runs to completion on the main
 * thread; failures go to standard error and to an error log next to the executable. Without
 * -silent, the window receives the settings and the optional action, and failures are shown in a
 * message box. The exit code is 0 on success and 1 on a reported failure.
 */
namespace MediaAudioController;

internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        // This is detected before parsing so that argument errors are also reported in silent
        // form.
        var silent = args.Any(arg => arg.Equals("-silent", StringComparison.OrdinalIgnoreCase));
        try
        {
            var requestedAction = ParseArguments(args, silent);
            var settings = AudioSettings.Load();

            if (silent)
            {
                // The null-forgiving operator is sound here because ParseArguments throws when
                // -silent has no action; GetResult rethrows the original exception, so IsReported
                // can match it.
                MediaController.ExecuteAsync(requestedAction!.Value, settings).GetAwaiter().GetResult();
            }
            else
            {
                ApplicationConfiguration.Initialize();
                System.Windows.Forms.Application.Run(new MainForm(settings, requestedAction));
            }
            return 0;
        }
        catch (Exception ex) when (IsReported(ex))
        {
            if (silent)
            {
                Console.Error.WriteLine(ex.Message);
                try
                {
                    // Each failure appends one line: a round-trip ("O") timestamp followed by the
                    // full exception text, including its stack trace.
                    File.AppendAllText(
                        Path.Combine(AppContext.BaseDirectory, "MediaAudioController.error.log"),
                        $"{DateTimeOffset.Now:O} {ex}{Environment.NewLine}");
                }
                catch (IOException logEx)
                {
                    // A failed log write is only printed, and the exit code stays 1.
                    Console.Error.WriteLine("Unable to write error log: " + logEx.Message);
                }
                catch (UnauthorizedAccessException logEx)
                {
                    Console.Error.WriteLine("Unable to write error log: " + logEx.Message);
                }
            }
            else
            {
                ShowError(ex);
            }
            return 1;
        }
    }

    /// <summary>
    /// The failures that are reported to the user; the window reports the same ones.
    /// </summary>
    internal static bool IsReported(Exception ex) =>
        ex is ArgumentException or InvalidOperationException or IOException or
            UnauthorizedAccessException or System.Text.Json.JsonException or
            System.Runtime.InteropServices.COMException or System.ComponentModel.Win32Exception or
            NotSupportedException;

    internal static void ShowError(Exception ex) =>
        System.Windows.Forms.MessageBox.Show(ex.Message, "Media Audio Controller",
            System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);

    /// <summary>
    /// Arguments are matched case-insensitively, so "-PLAY -silent" yields Play. Arguments such as
    /// "-play -pause", "-play -play", a repeated "-silent" or an unknown switch throw
    /// ArgumentException, which Main reports.
    /// </summary>
    private static MediaAction? ParseArguments(string[] args, bool silent)
    {
        MediaAction? action = null;
        var sawSilent = false;
        foreach (var arg in args)
        {
            if (arg.Equals("-silent", StringComparison.OrdinalIgnoreCase))
            {
                if (sawSilent) throw new ArgumentException("The -silent parameter may only be specified once.");
                sawSilent = true;
                continue;
            }

            var parsed = arg.ToLowerInvariant() switch
            {
                "-play"      => MediaAction.Play,
                "-pause"     => MediaAction.Pause,
                "-playpause" => MediaAction.PlayPause,
                _ => throw new ArgumentException("Unknown parameter: " + arg)
            };
            if (action is not null) throw new ArgumentException("Specify only one of -play, -pause, or -playpause.");
            action = parsed;
        }

        // Without -silent, no action is allowed, and null is passed on to the window.
        if (silent && action is null) throw new ArgumentException("-silent requires -play, -pause, or -playpause.");
        return action;
    }
}
