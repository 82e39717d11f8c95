using System.Collections.Generic;
using System.Linq;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;

/// <summary>
/// A parameter defining the configuration for an inventory operation over the air interface
/// </summary>
public class C1G2InventoryCommandParameter : AirProtocolInventoryCommandParameter
{
    /// <inheritdoc/>
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.C1G2InventoryCommand;
    /// <summary>
    /// A boolean value that should be set to true if this Inventory Command should be applied when the reader is
    /// operating in S0-S3 mode, or false if it should be applied against tags not aware of inventory states, i.e.
    /// when the reader is operating in Select mode.
    /// </summary>
    public bool TagInventoryStateAware { get; set; }
    /// <summary>
    /// A list of C1G2 filter parameters
    /// </summary>
    public List<C1G2FilterParameter> C1G2Filter { get; set; }
    /// <summary>
    /// An instance of the C1G2 RF Control parameter
    /// </summary>
    public C1G2RfControlParameter C1G2RfControl { get; set; }
    /// <summary>
    /// An instance of the C1G2 Singulation Control parameter
    /// </summary>
    public C1G2SingulationControlParameter C1G2SingulationControl { get; set; }
    /// <summary>
    /// A list of instances of the custom parameter which may be included to extend this parameter with custom
    /// values and parameters
    /// </summary>
    public List<CustomParameter> CustomExtensionPointList { get; set; }

    /// <summary>
    /// Default constructor
    /// </summary>
    public C1G2InventoryCommandParameter()
    {
    }

    /// <summary>
    /// Deserializing constructor
    /// </summary>
    /// <param name="parameterValue"></param>
    public C1G2InventoryCommandParameter(LlrpListBool parameterValue)
    {
        // Properties of this class are instantiated by reading the LlrpListBool directly, i.e. by using its value
        // type members, as opposed to parameters parsed from the value payload
        TagInventoryStateAware = parameterValue.ToObject<bool>(ref Cursor);
        // The flag takes one bit, and 7 reserved bits pad it to a full byte so the child
        // parameters start byte-aligned.
        Cursor += 7; // Skip reserved bits

        // Defined parameters have their own distinct properties, but the LlrpParameter doesn't know this
        // and parses all nested parameters into a single list
        var childParameters = ParseLlrpParameters(parameterValue, ref Cursor);

        // So then we need to extract the nested parameters and initialize our distinct properties
        C1G2Filter = childParameters.Where(p => p is C1G2FilterParameter).Cast<C1G2FilterParameter>().ToList();
        // Only the first RF control and the first singulation control are kept. Extra ones are
        // dropped, and a missing one leaves the property null.
        C1G2RfControl = (C1G2RfControlParameter) childParameters.FirstOrDefault(p => p is C1G2RfControlParameter);
        C1G2SingulationControl = (C1G2SingulationControlParameter) childParameters.FirstOrDefault(p => p is C1G2SingulationControlParameter);
        // Child parameters of any other type match none of these filters and are discarded.
        // Filters and custom parameters keep the order in which they were parsed.
        CustomExtensionPointList =
            childParameters
                .Where(p => p is CustomParameter)
                .Cast<CustomParameter>()
                .ToList()
        ;
    }

    /// <inheritdoc/>
    internal override LlrpListBool GetParameterValue()
    {
        var parameterBool = new LlrpListBool();
        // One flag bit plus 7 reserved bits, the same layout the deserializing constructor skips
        // over.
        parameterBool.AppendObject(TagInventoryStateAware);
        parameterBool.AppendReservedBits(7);
        // Children are written in a fixed order: filters, RF control, singulation control, then
        // custom parameters. The constructor picks them out by type, so reading them back does not
        // depend on this order.
        parameterBool.AppendObject(C1G2Filter);
        parameterBool.AppendObject(C1G2RfControl);
        parameterBool.AppendObject(C1G2SingulationControl);
        parameterBool.AppendObject(CustomExtensionPointList);

        return parameterBool;
    }
}
