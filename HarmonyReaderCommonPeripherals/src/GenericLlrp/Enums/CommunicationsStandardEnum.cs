/*
 * LLRP communications standards as 16-bit values; zero means unspecified, the rest follow
 * declaration order.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum CommunicationsStandardEnum : ushort
{
    Unspecified,
    UsFccPart15,
    Etsi302208,
    Etsi300220,
    AustraliaLipd1W,
    AustraliaLipd4W,
    JapanAribStdT89,
    HongKongOfta1049,
    TaiwanDgtLp0002,
    KoreaMicArticle52
}
