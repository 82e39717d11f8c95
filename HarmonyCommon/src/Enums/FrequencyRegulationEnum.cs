/*
 * Lists the radio regulations a reader can be set to, with one member per regional band and per
 * power or channel variant. Each member has a Display ShortName that holds its human-readable
 * label. No values are explicit, so each member's integer is its position from 0: Etsi302208_865
 * is 0 and EU_EN_300_440_V3_1_1 is 49. ToString and Enum.Parse work on the member name, not the
 * ShortName, so code that matches text must keep the two apart.
 */
using System.ComponentModel.DataAnnotations;

namespace HarmonyCommon.Enums;

/// <summary>
/// Enumeration representing regulations for frequency bands and power limits for global RFID
/// </summary>
public enum FrequencyRegulationEnum
{
    /// <summary>
    /// First member, so it is 0 and also the value of any unset field of this type.
    /// </summary>
    [Display(ShortName = "ETSI 302 208 ~865 MHz")]
    Etsi302208_865,

    /// <summary>
    /// The three ~916 MHz variants share a band and differ only in channel count: 2, 3 and 4
    /// channels take values 1, 2 and 3.
    /// </summary>
    [Display(ShortName = "ETSI 302 208 ~916 MHz (2 channels)")]
    Etsi302208_916_2Channel,
    
    [Display(ShortName = "ETSI 302 208 ~916 MHz (3 channels)")]
    Etsi302208_916_3Channel,
    
    [Display(ShortName = "ETSI 302 208 ~916 MHz (4 channels)")]
    Etsi302208_916_4Channel,
    
    /// <summary>
    /// Value 4. Its ShortName writes the section as 15.247b, while the member name uses underscores
    /// because C# identifiers cannot contain a dot.
    /// </summary>
    [Display(ShortName = "FCC Section 15.247b")]
    FccSection15_247_B,
    
    /// <summary>
    /// Several regions come as low and high power pairs, and each pair is two separate members,
    /// here 5 and 6.
    /// </summary>
    [Display(ShortName = "Japan ~916 MHz low power")]
    Japan_916_LowPower,
    
    [Display(ShortName = "Japan ~916 MHz high power")]
    Japan_916_HighPower,
    
    [Display(ShortName = "Algeria ~870 MHz")]
    Algeria_870,
    
    [Display(ShortName = "Australia ~918 MHz low power")]
    Australia_918_LowPower,
    
    [Display(ShortName = "Australia ~920 MHz high power")]
    Australia_920_HighPower,
    
    [Display(ShortName = "Bahrain ~920 MHz")]
    Bahrain_920,
    
    [Display(ShortName = "Bangladesh ~925 MHz")]
    Bangladesh_925,
    
    [Display(ShortName = "Brazil ~902 MHz")]
    Brazil_902,
    
    [Display(ShortName = "Brunei ~866 MHz (low power)")]
    Brunei_866_LowPower,
    
    [Display(ShortName = "Brunei ~923 MHz (high power)")]
    Brunei_923_HighPower,
    
    [Display(ShortName = "Chile ~915 MHz (low power)")]
    Chile_915_LowPower,
    
    [Display(ShortName = "Chile ~913 MHz (high power)")]
    Chile_913_HighPower,
    
    [Display(ShortName = "China ~920 MHz")]
    China_920,
    
    [Display(ShortName = "Colombia ~915 MHz")]
    Colombia_915,
    
    [Display(ShortName = "Ghana ~866 MHz")]
    Ghana_866,
    
    [Display(ShortName = "Ghana ~920 MHz")]
    Ghana_920,
    
    /// <summary>
    /// Four India entries cover the same ~865 MHz region and differ only by channel count and
    /// device label, taking values 21 to 24.
    /// </summary>
    [Display(ShortName = "India ~865 MHz (3 channels, Zebra)")]
    India_865_3Channels_Zebra,
    
    [Display(ShortName = "India ~865 MHz (3 channels, Zebra Handheld)")]
    India_865_3Channels_ZebraHandheld,
    
    [Display(ShortName = "India ~865 MHz (3 channels, SoltaLin)")]
    India_865_3Channels_SoltaLin,
    
    [Display(ShortName = "India ~865 MHz (4 channels, Impinj)")]
    India_865_4Channels_Impinj,
    
    [Display(ShortName = "Indonesia ~923 MHz")]
    Indonesia_923,
    
    [Display(ShortName = "Israel ~915 MHz")]
    Israel_915,
    
    [Display(ShortName = "Hong Kong ~920 MHz")]
    HongKong_920,
    
    [Display(ShortName = "Korea ~917 MHz (low power)")]
    Korea_917_LowPower,
    
    [Display(ShortName = "Korea ~923 MHz (high power)")]
    Korea_923_HighPower,
    
    [Display(ShortName = "Laos ~866 MHz")]
    Laos_866,
    
    [Display(ShortName = "Laos ~923 MHz")]
    Laos_923,
    
    [Display(ShortName = "Malaysia ~919 MHz")]
    Malaysia_919,
    
    [Display(ShortName = "Morocco ~867 MHz (low power)")]
    Morocco_867_LowPower,
    
    [Display(ShortName = "Morocco ~865 MHz (high power)")]
    Morocco_865_HighPower,
    
    [Display(ShortName = "New Zealand ~920 MHz")]
    NewZealand_920,
    
    [Display(ShortName = "Peru ~915 MHz")]
    Peru_915,
    
    [Display(ShortName = "Philippines ~918 MHz")]
    Philippines_918,
    
    [Display(ShortName = "Singapore ~866 MHz (low power)")]
    Singapore_866_LowPower,
    
    [Display(ShortName = "Singapore ~920 MHz (high power)")]
    Singapore_920_HighPower,
    
    [Display(ShortName = "South Africa ~916 MHz")]
    SouthAfrica_916,
    
    [Display(ShortName = "Taiwan ~922 MHz")]
    Taiwan_922,
    
    [Display(ShortName = "Thailand ~920 MHz")]
    Thailand_920,
    
    [Display(ShortName = "Uruguay ~902 MHz")]
    Uruguay_902,
    
    [Display(ShortName = "Venezuela ~922 MHz")]
    Venezuela_922,
    
    [Display(ShortName = "Vietnam ~866 MHz")]
    Vietnam_866,
    
    [Display(ShortName = "Vietnam ~918 MHz")]
    Vietnam_918,
    
    [Display(ShortName = "Vietnam ~920 MHz")]
    Vietnam_920,

    /// <summary>
    /// Values 48 and 49 come after the country list and name ETSI standards other than 302 208. A
    /// member inserted above them would shift both numbers.
    /// </summary>
    [Display(ShortName = "ETSI EN 300 220 V2.1.2")]
    EU_EN_300_220_V2_1_2,

    [Display(ShortName = "ETSI EN 300 440 V3.1.1")]
    EU_EN_300_440_V3_1_1,
}
