/*
 * Nullable location fields: public IP, country, state, city and coordinates.
 */
namespace HarmonyCommon.Models;

public class Geolocation
{
    public string? PublicIp { get; set; }
    public string? Country { get; set; }
    public string? State { get; set; }
    public string? City { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
}
