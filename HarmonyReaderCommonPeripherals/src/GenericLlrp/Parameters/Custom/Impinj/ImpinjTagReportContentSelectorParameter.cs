/*
 * Impinj custom parameter that groups up to five nested Impinj enable parameters: serialized TID,
 * RF phase angle, peak RSSI, GPS coordinates and optimized read. Decoding lets the base
 * constructor read first, then parses the nested parameters that follow and assigns each property
 * by matching subtype. Encoding writes the base output, then the five nested parameters in a fixed
 * order, then the inherited ImpinjCustomParameterList.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

public class ImpinjTagReportContentSelectorParameter : ImpinjCustomParameter
{
    public override ImpinjCustomParameterSubtypeEnum ParameterSubtype
        => ImpinjCustomParameterSubtypeEnum.TagReportContentSelector;
    public ImpinjEnableSerializedTidParameter EnableSerializedTid { get; set; }
    public ImpinjEnableRfPhaseAngleParameter EnableRfPhaseAngle { get; set; }
    public ImpinjEnablePeakRssiParameter EnablePeakRssi { get; set; }
    public ImpinjEnableGpsCoordinatesParameter EnableGpsCoordinates { get; set; }
    public ImpinjEnableOptimizedReadParameter EnableOptimizedRead { get; set; }

    public ImpinjTagReportContentSelectorParameter() : base()
    {
    }
    public ImpinjTagReportContentSelectorParameter(LlrpListBool parameterValue) : base(parameterValue)
    {
        // Cast throws InvalidCastException if any nested parameter parsed here is not an
        // ImpinjCustomParameter.
        List<ImpinjCustomParameter> customParameters = LlrpParameter.ParseLlrpParameters(parameterValue, ref Cursor).Cast<ImpinjCustomParameter>().ToList();
        // The null-conditional check skips null entries; a subtype that is absent leaves its
        // property null, and only the first match of each subtype is kept.
        EnableSerializedTid = (ImpinjEnableSerializedTidParameter)customParameters.FirstOrDefault(p => p?.ParameterSubtype == ImpinjCustomParameterSubtypeEnum.EnableSerializedTid); 
        EnableRfPhaseAngle = (ImpinjEnableRfPhaseAngleParameter)customParameters.FirstOrDefault(p => p?.ParameterSubtype == ImpinjCustomParameterSubtypeEnum.EnableRfPhaseAngle); 
        EnablePeakRssi = (ImpinjEnablePeakRssiParameter)customParameters.FirstOrDefault(p => p?.ParameterSubtype == ImpinjCustomParameterSubtypeEnum.EnablePeakRssi); 
        EnableGpsCoordinates = (ImpinjEnableGpsCoordinatesParameter)customParameters.FirstOrDefault(p => p?.ParameterSubtype == ImpinjCustomParameterSubtypeEnum.EnableGpsCoordinates); 
        EnableOptimizedRead = (ImpinjEnableOptimizedReadParameter)customParameters.FirstOrDefault(p => p?.ParameterSubtype == ImpinjCustomParameterSubtypeEnum.EnableOptimizedRead);
    }

    internal override LlrpListBool GetParameterValue()
    {
        LlrpListBool ret = new();
        ret.AddRange(base.GetParameterValue());
        // This order fixes the encoded layout; decoding does not rely on it, because it matches by
        // subtype.
        ret.AppendObject(EnableSerializedTid);
        ret.AppendObject(EnableRfPhaseAngle);
        ret.AppendObject(EnablePeakRssi);
        ret.AppendObject(EnableGpsCoordinates);
        ret.AppendObject(EnableOptimizedRead);
        ret.AppendObject(ImpinjCustomParameterList);
        return ret;
    }
}
