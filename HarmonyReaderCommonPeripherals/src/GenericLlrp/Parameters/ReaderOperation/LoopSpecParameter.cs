/*
 * Loop spec carrying a LoopCount. Because it is a SpecParameter, it is collected into
 * RoSpecParameter.ListOfSpecs. Only a parameterless constructor is present.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation
{
    public class LoopSpecParameter : SpecParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.LoopSpec;

        public uint LoopCount { get; set; }

        public LoopSpecParameter() : base() { }
    }
}
