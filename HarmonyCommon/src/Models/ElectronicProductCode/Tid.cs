/*
 * Decodes fields of an RFID tag's TID memory from its hex content. Flag bits, the 9-bit designer
 * number and the 12-bit model number sit at fixed bit addresses, so these properties return null
 * unless the read started at word 0. Names come from matching those numbers against a
 * mask-designer list, which is loaded from an embedded resource on first use and kept in a static
 * field. When the XTID flag allows it, the hex from character 8 on is handed to Xtid.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyCommon.Extensions;
using Newtonsoft.Json;
using Serilog;
using MessagePack;
using MongoDB.Bson.Serialization.Attributes;

namespace HarmonyCommon.Models.ElectronicProductCode;

[MessagePackObject]
public class Tid : HexadecimalEntityWithPointer
{
    private static readonly ILogger Log = global::Serilog.Log.ForContext<Tid>();
    /// <summary>
    /// Bit addresses within the TID are: XTID flag 8, security 9, file 10, designer number 11 to
    /// 19, and model number 20 to 31.
    /// </summary>
    private const int XtidPresentAddress = 8;
    private const int SecurityAddress = XtidPresentAddress + 1;
    private const int FileAddress = SecurityAddress + 1;
    private const int MdidAddress = FileAddress + 1;           // Mask Designer IDentifier see https://www.gs1.org/epcrfid/tids/2_0_0
    private const int MdidLength = 9;
    private const int TagModelNumberAddress = MdidAddress + MdidLength;
    private const int TagModelNumberLength = 12;
    private static Mdid.EpcMdidList? epcMdidList;

    public Tid() { }
    public Tid(string hexadecimal, ushort wordPointer) : base(hexadecimal, wordPointer) { }

    private static void ParseMdidList()
    {
        // Loading happens only while the field is null. A failure stores an empty list, so it is
        // not retried and lookups find no match.
        if (epcMdidList != null) return;
        const string resourceName = "HarmonyCommon.Models.ElectronicProductCode.Mdid.EpcMdidList.json";
        var assembly = System.Reflection.Assembly.GetExecutingAssembly();
        using var resourceStream = assembly.GetManifestResourceStream(resourceName);
        if (resourceStream != null)
        {
            try
            {
                var serializer = new JsonSerializer();
                using var sr = new StreamReader(resourceStream);
                using var reader = new JsonTextReader(sr);
                epcMdidList = serializer.Deserialize<Mdid.EpcMdidList>(reader);
                Log.Information("GS1 EPC MDID list initialised");
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in deserializing EpcMdidList");
                epcMdidList = new Mdid.EpcMdidList();
            }
        }
        else
        {
            Log.Warning("Not possible to find resource file for EpcMdidList");
            epcMdidList = new Mdid.EpcMdidList();
        }
    }

    protected override bool? GetBool(int pointer)
    {
        // Bit addresses count from the start of TID memory, so data read from a later word pointer
        // is not decoded.
        if (WordPointer != 0) { return null; }
        return base.GetBool(pointer);
    }

    /// <summary>
    /// Decoded properties are left out of BSON and MessagePack and are recomputed from the hex
    /// after loading.
    /// </summary>
    [BsonIgnore, IgnoreMember]
    public bool? XtidPresent => GetBool(XtidPresentAddress);

    [BsonIgnore, IgnoreMember]
    public bool? Security => GetBool(SecurityAddress);

    [BsonIgnore, IgnoreMember]
    public bool? File => GetBool(FileAddress);

    [BsonIgnore, IgnoreMember]
    public uint? ManufacturerNumber
    {
        get
        {
            if (WordPointer != 0) { return null; }
            var bits = Hexadecimal.ToBitArray();
            // At least 20 bits are needed so that the 9 designer bits at 11 to 19 exist.
            if (bits.Length < TagModelNumberAddress) return null;
            return bits.ToUInt(MdidAddress, MdidLength);
        }
    }

    [BsonIgnore, IgnoreMember]
    public uint? ModelNumber
    {
        get
        {
            if (WordPointer != 0) { return null; }
            var bits = Hexadecimal.ToBitArray();
            // 32 bits cover the 12 model bits at 20 to 31.
            if (bits.Length < 32) return null;
            return bits.ToUInt(TagModelNumberAddress, TagModelNumberLength);
        }
    }

    private Mdid.RegisteredMaskDesigner? RegisteredMaskDesigner
    {
        get
        {
            ParseMdidList();
            // ManufacturerNumber is recomputed for each entry. Nullable Equals also matches a null
            // number to an entry whose MdidDecimal is null.
            return epcMdidList?.RegisteredMaskDesigners?
                .FirstOrDefault(r => r.MdidDecimal.Equals(ManufacturerNumber));
        }
    }

    private Mdid.TagModel? TagModel => 
        RegisteredMaskDesigner?.Chips?
        .FirstOrDefault(c => c.TmnDecimal.Equals(ModelNumber));

    [BsonIgnore, IgnoreMember]
    public string? ManufacturerName => RegisteredMaskDesigner?.Manufacturer;

    [BsonIgnore, IgnoreMember]
    public string? ModelName => TagModel?.ModelName;

    [BsonIgnore, IgnoreMember]
    public Xtid? Xtid
    {
        get
        {
            // At least 16 hex characters are needed, and the first 8 (32 bits) are skipped, so
            // Xtid gets the data after them.
            if (XtidPresent is false || WordPointer != 0 || Hexadecimal.Length < 16) return null;
            return new Xtid(Hexadecimal[8..]);
        }
    }
}
