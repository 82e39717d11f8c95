/*
 * Parses a reader exception event: a length-prefixed message, then optional ROSpec ID, spec index,
 * inventory parameter spec ID and antenna ID parameters, plus any custom extensions. Only a
 * parsing constructor is defined here, so the class turns received data into properties and has no
 * serializer of its own.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives;

using System.Collections.Generic;
using System.Linq;

using Enums;

using Custom;

using DataTypes;

/// <summary>
/// 16.2.8.1 ReaderExceptionEvent Parameter
/// </summary>
public class ReaderExceptionEventParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.ReaderExceptionEvent;

    public RoSpecIdParameter? RoSpecId { get; set; }

    public SpecIndexParameter? SpecIndex { get; set; }

    public InventoryParameterSpecIdParameter? InventoryParameterSpecId { get; set; }

    public AntennaIdParameter? AntennaId { get; set; }

    public string? Message { get; set; }

    public List<CustomParameter>? CustomExtensionPointList { get; set; }

    public ReaderExceptionEventParameter(LlrpListBool parameterValue)
    {
        var messageLength = parameterValue.ToObject<ushort>(ref this.Cursor)!;
        // A zero length leaves Message null instead of an empty string and skips the string read,
        // so the cursor goes straight to the nested parameters.
        if (messageLength > 0)
        {
            this.Message = parameterValue.ToObject<string>(ref this.Cursor, messageLength)!;
        }

        var parameters = ParseLlrpParameters(parameterValue, ref this.Cursor);

        // Each lookup yields null when that parameter is absent, and the first match wins if it
        // appears more than once.
        this.RoSpecId = (RoSpecIdParameter)(parameters?.FirstOrDefault(p => p is RoSpecIdParameter)!);
        this.SpecIndex = (SpecIndexParameter)(parameters?.FirstOrDefault(p => p is SpecIndexParameter)!);
        this.InventoryParameterSpecId = (InventoryParameterSpecIdParameter)(parameters?.FirstOrDefault(p => p is InventoryParameterSpecIdParameter)!);
        this.AntennaId = (AntennaIdParameter)(parameters?.FirstOrDefault(p => p is AntennaIdParameter)!);
        this.CustomExtensionPointList = parameters?.Where(p => p is CustomParameter).Cast<CustomParameter>().ToList();
    }
}
