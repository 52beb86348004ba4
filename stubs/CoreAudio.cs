// Stand-in for Windows' Core Audio (the MMDevice enumerator of render endpoints and the policy config
// that sets the default), which exists only on Windows: the endpoints and the default's id are the
// file audio-endpoints.json beside the program, read anew on each call.
using System.Text.Json;

namespace CoreAudio;

public sealed class AudioEndpoint
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public bool Active { get; set; }
}

public sealed class MMDeviceEnumerator
{
    private static string FilePath => Path.Combine(AppContext.BaseDirectory, "audio-endpoints.json");

    public List<AudioEndpoint> Endpoints { get; set; } = [];
    public string? DefaultId { get; set; }

    public static MMDeviceEnumerator Read() => File.Exists(FilePath)
        ? JsonSerializer.Deserialize<MMDeviceEnumerator>(File.ReadAllText(FilePath)) ?? new MMDeviceEnumerator()
        : new MMDeviceEnumerator();

    public static void SetDefaultEndpoint(string id)
    {
        var state = Read();
        state.DefaultId = id;
        File.WriteAllText(FilePath, JsonSerializer.Serialize(state));
    }
}
