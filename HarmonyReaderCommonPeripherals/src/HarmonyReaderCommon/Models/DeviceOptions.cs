/*
 * Per-device settings: environment, device, reader, backend and web app hostnames, MessagePack use
 * and a Serilog level switch; the NTP server is a fixed static value.
 */
using Serilog.Core;

namespace HarmonyReaderCommon.Models;

public class DeviceOptions
{
    public string Environment { get; set; }

    public string Device { get; set; }

    public string ReaderHostname { get; set; }

    public string BackendHostname { get; set; } = "https://backend.example";

    public string WebAppHostname { get; set; }

    public static string NtpServer => "time.google.com";

    public bool CanUseMessagePack { get; set; } = true;

    public LoggingLevelSwitch LevelSwitch { get; set; }
}
