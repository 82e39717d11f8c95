using HarmonyCommon.Models.ElectronicProductCode;
using FluentValidation;

namespace HarmonyCommon.Models.ReadPoints.Triggers
{
    /// <summary>
    /// Each property that is set describes one change written to the target tag.
    /// </summary>
    public class RfidWriteParameters
    {
        /// <summary>
        /// The EPC to write to the EPC memory bank of the tag. Must be be the correct length for its size
        /// </summary>
        public Epc Epc { get; set; }
        /// <summary>
        /// Access password to write. This is only used if the tag supports access passwords (despite "Custom" being a valid SGTIN TagData access operation for tags that don't support access passwords).
        /// This is an eight hex character string. *DO NOT PASS 00000000* unless you definitely want the password to be blank.
        /// </summary>
        public string AccessPassword { get; set; } // Access password is ignored if the tag doesn't support access passwords.
        /// <summary>
        /// Kill password of the tag.
        /// This is an eight hex character string. *DO NOT PASS 00000000* unless you definitely want the password to be blank.
        /// </summary>
        public string KillPassword { get; set; } // Kill password is ditto above.
        /// <summary>
        /// A trigger to inject during or after the Write set/write/read actions are completed.
        /// Generally you will not use this with <c>RfidTrigger</c>, since it is pass-through.
        /// However it does work with <c>RfidAccessTrigger</c>, which provides confirmation after write of the tag.
        /// </summary>
        public CustomWriteParameters Custom { get; set; } // Field for performing custom write before/after the action specified by the Set bank.
    }

    /// <summary>
    /// Only Epc is validated. The password formats and the Custom data go unchecked unless they are
    /// validated somewhere else.
    /// </summary>
    public class RfidWriteParametersValidator : AbstractValidator<RfidWriteParameters>
    {
        public RfidWriteParametersValidator()
        {
            // Rejects a null parameters object.
            RuleFor(x => x).NotNull();
            RuleFor(x => x.Epc).SetValidator(new EpcValidator());
        }
    }
}
