/*
 * Drives the program end to end through its private Main and through MainForm, with audio
 * endpoints, media session and settings kept in JSON files. Each test writes the state it needs,
 * runs, and checks the exit code. It then reads the files back: the default endpoint id, the
 * session status as text, and exception type names in the error log.
 */
using System.Reflection;
using System.Windows.Forms;
using CoreAudio;
using Xunit;

namespace MediaAudioController.Tests;

// The program and the stand-ins keep their state in files beside the program; each test lays them anew.
public class ProgramTests
{
    private static string Beside(string name) => Path.Combine(AppContext.BaseDirectory, name);
    private static string SessionFile => Beside("media-session.json");
    private static string EndpointsFile => Beside("audio-endpoints.json");
    private static string ErrorLog => Beside("MediaAudioController.error.log");

    public ProgramTests()
    {
        // File.Delete does nothing when the file is absent, so no check is needed; removing the
        // log lets the later Contains checks see only this test's errors.
        File.Delete(SessionFile);
        File.Delete(ErrorLog);
        // "c" is the inactive one.
        File.WriteAllText(EndpointsFile, """
            {"Endpoints":[{"Id":"a","Name":"A","Active":true},{"Id":"b","Name":"B","Active":true},
            {"Id":"c","Name":"C","Active":false}],"DefaultId":"a"}
            """);
        // Both actions point at "b" while "a" is the default, so any switch shows up as DefaultId
        // turning to "b".
        new AudioSettings { PlayDeviceId = "b", PauseDeviceId = "b" }.Save();
    }

    /// <summary>
    /// Example: Session("Paused", canPause: false) writes
    /// {"Status":"Paused","CanPlay":true,"CanPause":false}; with two dollar signs, single braces
    /// are literal text and double braces are the holes.
    /// </summary>
    private static void Session(string status, bool canPlay = true, bool canPause = true) => File.WriteAllText(
        SessionFile, $$"""{"Status":"{{status}}","CanPlay":{{(canPlay ? "true" : "false")}},"CanPause":{{(canPause ? "true" : "false")}}}""");

    private static string? DefaultId => MMDeviceEnumerator.Read().DefaultId;

    /// <summary>
    /// Main is private and static, so it is found by reflection; args is wrapped in an array
    /// because Invoke takes the parameter list, and an exception escaping Main would arrive as
    /// TargetInvocationException.
    /// </summary>
    private static int Run(params string[] args) => (int)typeof(Program)
        .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [args])!;

    /// <summary>
    /// Trace of the third row: the session is Playing, so -playpause pauses it and the output moves
    /// to the pause device "b"; in the last row Stopped is not playing, so it plays.
    /// </summary>
    [Theory]
    [InlineData("-play", "Paused", "Playing")]
    [InlineData("-pause", "Playing", "Paused")]
    [InlineData("-playpause", "Playing", "Paused")]
    [InlineData("-playpause", "Stopped", "Playing")]
    public void Silent_action_switches_to_the_chosen_device_and_drives_the_session(string action, string before, string after)
    {
        Session(before);
        Assert.Equal(0, Run("-silent", action));
        Assert.Equal("b", DefaultId);
        Assert.Contains(after, File.ReadAllText(SessionFile));
    }

    [Fact]
    public void Playpause_without_a_session_plays_and_an_inactive_device_falls_back_to_the_default()
    {
        // With no session file, -playpause is taken as play and still switches to "b"; -silent may
        // come before or after the action.
        Assert.Equal(0, Run("-playpause", "-silent"));
        Assert.Equal("b", DefaultId);
        // PauseDeviceId "c" is inactive and PlayDeviceId is left null, yet the output stays "b",
        // the default left by the first run.
        new AudioSettings { PauseDeviceId = "c" }.Save();
        Assert.Equal(0, Run("-silent", "-pause"));
        Assert.Equal("b", DefaultId);
    }

    [Theory]
    [InlineData("Playing", false, "a")] // a refused pause leaves the output as it was
    [InlineData("Paused", false, "b")] // a refused play leaves it switched
    [InlineData("Changing", true, "a")] // a state that cannot be toggled changes nothing
    public void Refused_or_unknown_session_fails_and_is_logged(string status, bool accepts, string deviceAfter)
    {
        // With accepts false, both CanPlay and CanPause are false, so the session refuses
        // whichever request the program makes.
        Session(status, canPlay: accepts, canPause: accepts);
        Assert.Equal(1, Run("-silent", "-playpause"));
        Assert.Equal(deviceAfter, DefaultId);
        Assert.Contains("InvalidOperationException", File.ReadAllText(ErrorLog));
    }

    [Fact]
    public void Missing_default_device_fails_before_anything_changes()
    {
        // The default now names the inactive "c" and the settings are empty, so no device is
        // usable. The unchanged file and the still Playing session show the failure comes before
        // any switch or pause.
        var endpoints = File.ReadAllText(EndpointsFile).Replace("\"DefaultId\":\"a\"", "\"DefaultId\":\"c\"");
        File.WriteAllText(EndpointsFile, endpoints);
        new AudioSettings().Save();
        Session("Playing");
        Assert.Equal(1, Run("-silent", "-pause"));
        Assert.Equal(endpoints, File.ReadAllText(EndpointsFile));
        Assert.Contains("Playing", File.ReadAllText(SessionFile));
    }

    /// <summary>
    /// The cases are no action, two actions, a repeated -silent and an unknown flag.
    /// </summary>
    [Theory]
    [InlineData("-silent")]
    [InlineData("-silent", "-play", "-pause")]
    [InlineData("-silent", "-silent", "-play")]
    [InlineData("-silent", "-stop")]
    public void Bad_arguments_fail_and_are_logged(params string[] args)
    {
        Assert.Equal(1, Run(args));
        Assert.Contains("ArgumentException", File.ReadAllText(ErrorLog));
    }

    [Fact]
    public void Malformed_settings_fail_and_are_logged()
    {
        // Invalid JSON written straight into the settings file makes the load inside Main throw.
        File.WriteAllText(Beside("MediaAudioController.settings.json"), "{bad");
        Assert.Equal(1, Run("-silent", "-play"));
        Assert.Contains("JsonException", File.ReadAllText(ErrorLog));
    }

    [Fact]
    public void Window_lists_active_devices_runs_the_requested_action_and_saves_choices()
    {
        Session("Playing");
        using var form = new MainForm(AudioSettings.Load(), MediaAction.Pause);
        // Controls[0] is the layout panel; its lists come back in the order added, the play list
        // first.
        var lists = form.Controls[0].Controls.OfType<ComboBox>().ToArray();
        Assert.Equal(["A", "B"], lists[0].Items.Cast<AudioDevice>().Select(device => device.Name));
        Assert.Equal("b", ((AudioDevice)lists[1].SelectedItem).Id);

        form.Show();
        // The action runs asynchronously from Shown, so messages are pumped for up to 100 × 50 ms,
        // five seconds, until the default becomes "b".
        for (var i = 0; i < 100 && DefaultId != "b"; i++)
        {
            Application.DoEvents();
            Thread.Sleep(50);
        }
        Assert.Contains("Paused", File.ReadAllText(SessionFile));
        Assert.Equal("b", DefaultId);

        // Index 0 is "A"; clicking Save must write its id, "a", into the settings file that Load
        // reads back.
        lists[0].SelectedIndex = 0;
        form.Controls[0].Controls.OfType<Button>().Single().PerformClick();
        Assert.Equal("a", AudioSettings.Load().PlayDeviceId);
    }
}
