using FluentValidation;
using HarmonyCommon.Helpers;
using HarmonyCommon.Models.Settings;

namespace HarmonyCommon.Models.ReadPoints.Triggers
{
    /// <summary>
    /// A raw write of hex words to a memory bank at a word offset.
    /// </summary>
    public class CustomWriteParameters
    {
        /// <summary>
        /// The memory bank on which to perform the custom write operation. EPC is 01, User memory is 11, TID is 10
        /// </summary>
        public MemoryBank MemoryBank { get; set; }
        /// <summary>
        /// Which word address in the given memory bank to start writing at. 0 is the start since the first 32 bits of each memory bank is its header.
        /// </summary>
        public ushort WordPointer { get; set; }
        /// <summary>
        /// Data to write. Must be a multiple of 4 hexadecimal digits in length, including any 0s if required.
        /// </summary>
        public string Data { get; set; }
    }

    /// <summary>
    /// Only the length of Data is checked here. A null Data passes, and so do characters that are
    /// not hex.
    /// </summary>
    public class CustomWriteParametersValidator : AbstractValidator<CustomWriteParameters>
    {
        public CustomWriteParametersValidator()
        {
            RuleFor(x => x.Data).Custom((value, context) =>
              {
                  if (value != null && value.Length % HarmonyConstants.HexDigitsPerWord != 0)
                  {
                      context.AddFailure("Data should always have a length multiple of " + HarmonyConstants.HexDigitsPerWord);
                  }
              });
        }
    }
}
