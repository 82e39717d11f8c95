/*
 * Carries antenna rotation parameters and is the only operation here with an assumed timeout of
 * 30000 instead of 12000.
 */
using HarmonyCommon.Models.ReadPoints.Triggers;

namespace HarmonyReaderCommon.Peripherals.PeripheralManagement.Models.PeripheralOperations;

public class RotateAntennasOperation : PeripheralOperation
{
    public readonly RotateAntennaParameters RotateAntennaParameters;
    
    public RotateAntennasOperation(RotateAntennaParameters rotateAntennaParameters) : base(
        PeripheralOperationType.RotateAntennas, false, 30000)
    {
        RotateAntennaParameters = rotateAntennaParameters;
    }
}
