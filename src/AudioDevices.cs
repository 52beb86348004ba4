using CoreAudio;

namespace MediaAudioController;

internal sealed record AudioDevice(string Id, string Name);

internal sealed class AudioDevices(IReadOnlyList<AudioDevice> active, AudioDevice? defaultDevice)
{
    public IReadOnlyList<AudioDevice> Active { get; } = active;

    public static AudioDevices GetActiveDevices()
    {
        var endpoints = MMDeviceEnumerator.Read();
        var active = endpoints.Endpoints.Where(endpoint => endpoint.Active)
            .Select(endpoint => new AudioDevice(endpoint.Id, endpoint.Name)).ToList();
        // An inactive default counts as no default.
        return new AudioDevices(active, active.FirstOrDefault(device => device.Id == endpoints.DefaultId));
    }

    /// <summary>
    /// The preferred device when it is active, else the current default; null when there is neither.
    /// </summary>
    public AudioDevice? Resolve(string? preferredId) =>
        Active.FirstOrDefault(device => device.Id == preferredId) ?? defaultDevice;

    public static void SetDefault(string id) => MMDeviceEnumerator.SetDefaultEndpoint(id);
}
