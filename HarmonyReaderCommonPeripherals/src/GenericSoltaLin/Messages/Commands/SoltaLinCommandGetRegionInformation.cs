/*
 * Queries region information, sending the region number as one byte when it is set and an empty
 * block otherwise.
 */
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Commands;

public class SoltaLinCommandGetRegionInformation : SoltaLinMessage
{
    protected override CommandEnum Command => CommandEnum.CmdGetRegionInformation;

    public byte? RegionNumber { get; set; }

    protected override List<byte> Parameters
    {
        get
        {
            var parameters = new List<byte>();

            // Null and region 0 differ: null sends nothing, while 0 sends one zero byte.
            if (RegionNumber != null)
            {
                parameters.Add(RegionNumber.Value);
            }

            return parameters;
        }
    }
}
