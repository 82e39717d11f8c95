/*
 * Abstract TlvParameter base for TagSpec parameters; it adds no members and has only a protected
 * constructor.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using Human = HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Configuration.HumanReadableParameter;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol;

public abstract class TagSpecParameter : TlvParameter
{
    protected TagSpecParameter()
    {
    }
}
