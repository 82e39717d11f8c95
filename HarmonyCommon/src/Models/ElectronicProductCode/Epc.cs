using System;
using System.Linq;
using FluentValidation;
using HarmonyCommon.Helpers;
using MessagePack;

namespace HarmonyCommon.Models.ElectronicProductCode;

/// <summary>
/// The EPC as hex, with the PC word the tag backscattered when the reader reports it.
/// </summary>
[MessagePackObject]
public class Epc : HexadecimalEntity
{
    private const int PcLengthShift = 11;
    private const ushort PcNonLengthBits = 0x07FF;

    public Epc() { }
    public Epc(string hexadecimal) : base(hexadecimal) { }
    public Epc(string hexadecimal, PcWord pc) : base(hexadecimal)
    {
        Pc = pc;
    }

    [Key(1)]
    public PcWord? Pc { get; set; }

    /// <summary>
    /// The EPC bank from word 1 on: a PC word whose length bits match this EPC (the other PC bits
    /// are kept from Pc when known, else 0), followed by the EPC. A 96-bit EPC gives "3000" + EPC.
    /// </summary>
    public string GetEpcMemoryBankFromWordOne()
    {
        var words = Hexadecimal.Length / HarmonyConstants.HexDigitsPerWord;
        var pc = (ushort)((words << PcLengthShift) | ((Pc?.Value ?? 0) & PcNonLengthBits));
        return pc.ToString("X4") + Hexadecimal;
    }
}

/// <summary>
/// An EPC must be hex digits only, in whole 16-bit words.
/// </summary>
public class EpcValidator : AbstractValidator<Epc>
{
    public EpcValidator()
    {
        RuleFor(x => x.Hexadecimal).NotEmpty();
        RuleFor(x => x.Hexadecimal).Custom((value, context) =>
        {
            if (value == null) return;
            if (value.Length % HarmonyConstants.HexDigitsPerWord != 0)
            {
                context.AddFailure("Hexadecimal should always have a length multiple of " + HarmonyConstants.HexDigitsPerWord);
            }
            if (!value.All(Uri.IsHexDigit))
            {
                context.AddFailure("Hexadecimal should only contain the characters 0-9 and A-F");
            }
        });
    }
}
