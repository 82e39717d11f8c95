/*
 * Holds a rotation amount in degrees and a direction as public fields rather than properties.
 */
using FluentValidation;

namespace HarmonyCommon.Models.ReadPoints.Triggers
{
    public class RotateAntennaParameters
    {
        public int AntennaRotationDegrees;
        public AntennaRotationDirection AntennaRotationDirection;
    }
}
