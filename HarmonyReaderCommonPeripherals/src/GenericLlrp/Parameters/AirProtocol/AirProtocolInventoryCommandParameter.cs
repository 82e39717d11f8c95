/*
 * Abstract TlvParameter base for inventory command parameters; it adds no members, and its
 * protected constructor lets only derived classes create instances.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using Human = HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Configuration.HumanReadableParameter;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol;

public abstract class AirProtocolInventoryCommandParameter : TlvParameter
{
    protected AirProtocolInventoryCommandParameter()
    {
    }
}
