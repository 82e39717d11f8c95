/*
 * Empty abstract base that groups C1G2 operation specs, such as C1G2ReadParameter.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;

public abstract class C1G2OpSpecParameter : OpSpecParameter;
