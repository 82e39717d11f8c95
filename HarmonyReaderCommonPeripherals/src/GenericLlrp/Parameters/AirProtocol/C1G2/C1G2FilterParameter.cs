using System.Linq;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;

/// <summary>
/// The Impinj C1G2 Filter parameter
/// </summary>
public class C1G2FilterParameter : TlvParameter
{
    /// <inheritdoc/>
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.C1G2Filter;

    /// <summary>
    /// Instance of C1G2TagInventoryMaskParameter representing the Target Tag Mask parameter
    /// </summary>
    public C1G2TagInventoryMaskParameter TargetTagMask { get; set; }

    /// <summary>
    /// The truncate field
    /// </summary>
    public TruncateEnum Truncate { get; set; }

    /// <summary>
    /// An instance of the C1G2TagInventoryStateAwareFilterAction to be applied when operating in S0-S3 mode
    /// </summary>
    public C1G2TagInventoryStateAwareFilterAction TagInventoryStateAwareAction { get; set; }

    /// <summary>
    /// An instance of C1G2TagInventoryStateUnawareFilterAction to be applied when operating in Select mode (which
    /// operates independently of current inventory states)
    /// </summary>
    public C1G2TagInventoryStateUnawareFilterAction TagInventoryStateUnawareAction { get; set; }

    /// <summary>
    /// Default constructor
    /// </summary>
    public C1G2FilterParameter()
    {
    }

    /// <summary>
    /// Deserializing Constructor
    /// </summary>
    /// <param name="parameterValue"></param>
    public C1G2FilterParameter(LlrpListBool parameterValue)
    {
        // Set truncate field
        Truncate = parameterValue.ToObject<TruncateEnum>(ref Cursor, 2);
        // The 2-bit truncate value and these 6 reserved bits fill one byte. Skipping them leaves
        // the cursor on the byte boundary where the child parameters begin; without the skip,
        // parsing would start mid-byte.
        Cursor += 6;

        // Get child parameters
        var childParameters = ParseLlrpParameters(parameterValue, ref Cursor);

        // Initialize properties
        TargetTagMask = (C1G2TagInventoryMaskParameter) childParameters?.FirstOrDefault(p =>
            p is C1G2TagInventoryMaskParameter);
        // If a child type appears more than once, only the first is kept. If it is absent, or no
        // children were parsed, the property stays null.
        TagInventoryStateAwareAction = (C1G2TagInventoryStateAwareFilterAction) childParameters?.FirstOrDefault(p =>
            p is C1G2TagInventoryStateAwareFilterAction);
        TagInventoryStateUnawareAction = (C1G2TagInventoryStateUnawareFilterAction) childParameters?.FirstOrDefault(
            p => p is C1G2TagInventoryStateUnawareFilterAction);
    }

    /// <inheritdoc/>
    internal override LlrpListBool GetParameterValue()
    {
        var parameterBool = new LlrpListBool();
        // Must mirror the deserializing constructor: 2 truncate bits, then 6 reserved bits, then
        // the children.
        parameterBool.AppendObject(Truncate, 2);
        parameterBool.AppendReservedBits(6);
        parameterBool.AppendObject(TargetTagMask);
        parameterBool.AppendObject(TagInventoryStateAwareAction);
        parameterBool.AppendObject(TagInventoryStateUnawareAction);

        return parameterBool;
    }
}
