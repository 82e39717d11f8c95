/*
 * One mask designer entry with its chips. MdidDecimal turns the binary Mdid text into a number
 * once and caches it.
 */
using System;
using System.Collections.Generic;
using Serilog;

namespace HarmonyCommon.Models.ElectronicProductCode.Mdid;

public class RegisteredMaskDesigner
{
    private uint? mdidDecimal;
    public string? Mdid { get; set; }
    public string? Manufacturer { get; set; }
    public string? ManufacturerUrl { get; set; }
    public uint? MdidDecimal
    {
        get
        {
            if (mdidDecimal is not null) return mdidDecimal;
            try
            {
                // Mdid is read as base 2, so "000000101" gives 5. On failure the warning is
                // logged, null is returned and the cache stays empty, so the next read tries
                // again.
                mdidDecimal = Convert.ToUInt32(Mdid, 2);
                return mdidDecimal;
            }
            catch (Exception e)
            {
                Log.Warning(e, "Exception in converting Mdid binary string to decimal value");
                return null;
            }
        }
    }
    public List<TagModel>? Chips { get; set; }
}
