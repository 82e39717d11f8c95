using System;

using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj
{
    /// <summary>
    ///     ImpinjRfPhaseAngleParameter.
    /// </summary>
    public class ImpinjRfPhaseAngleParameter : ImpinjCustomParameter
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImpinjRfPhaseAngleParameter" /> class.
        /// </summary>
        public ImpinjRfPhaseAngleParameter(LlrpListBool parameterValue)
            : base(parameterValue)
        {
            // The raw phase is an unsigned 16-bit count; PhaseAngleInRadians scales it as 4π/8192
            // per step, so 2048 maps to π.
            PhaseAngle = parameterValue.ToObject<ushort>(ref Cursor);
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.RfPhaseAngle;

        /// <summary>
        ///     Gets or sets the phase angle.
        /// </summary>
        public ushort PhaseAngle { get; set; }

        /// <summary>
        ///     Gets the phase angle in radians.
        /// </summary>
        public double PhaseAngleInRadians => PhaseAngle * (4.0 * Math.PI / 8192.0);

        #endregion
    }
}
