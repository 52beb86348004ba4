/*
 * Builds a window with two drop-down lists of active audio devices, one for playing and one for
 * pausing. It also has a Save button that writes the chosen ids into the given AudioSettings and
 * saves them. When an action is passed in, it runs against that same settings object once the
 * window is first shown. Both the save and the action go through ReportAsync.
 */
using System.Windows.Forms;

namespace MediaAudioController;

internal sealed class MainForm : Form
{
    public MainForm(AudioSettings settings, MediaAction? requestedAction)
    {
        Text = "Media Audio Controller";
        AutoSize = true;
        var devices = AudioDevices.GetActiveDevices();
        var playDevice = DeviceList(devices, settings.PlayDeviceId);
        var pauseDevice = DeviceList(devices, settings.PauseDeviceId);
        var save = new Button { Text = "Save", AutoSize = true };
        save.Click += async (_, _) => await ReportAsync(() =>
        {
            // Items are AudioDevice objects, so the selection maps back to its Id; with nothing
            // selected the setting becomes null.
            settings.PlayDeviceId = (playDevice.SelectedItem as AudioDevice)?.Id;
            settings.PauseDeviceId = (pauseDevice.SelectedItem as AudioDevice)?.Id;
            settings.Save();
            return Task.CompletedTask;
        });
        // Shown fires only on the first display, so the action starts once the window is up, not
        // during construction.
        if (requestedAction is { } action)
            Shown += async (_, _) => await ReportAsync(() => MediaController.ExecuteAsync(action, settings));

        var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill };
        // With two columns the panel fills row by row: each label sits beside its list, and Save
        // takes the first cell of a third row.
        layout.Controls.AddRange([
            new Label { Text = "Play device:", AutoSize = true }, playDevice,
            new Label { Text = "Pause device:", AutoSize = true }, pauseDevice,
            save]);
        Controls.Add(layout);
    }

    private static ComboBox DeviceList(AudioDevices devices, string? savedId)
    {
        var list = new ComboBox
            { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = nameof(AudioDevice.Name), Width = 300 };
        list.Items.AddRange([.. devices.Active]);
        // The saved id, which may be null, goes through Resolve, and its result becomes the
        // selection; the test expects saved id "b" to select device b.
        list.SelectedItem = devices.Resolve(savedId);
        return list;
    }

    // The window stays open after a failure, which is shown as Program shows it.
    private static async Task ReportAsync(Func<Task> job)
    {
        try
        {
            await job();
        }
        catch (Exception ex) when (Program.IsReported(ex))
        {
            Program.ShowError(ex);
        }
    }
}
