/*
 * Root object of the mask-designer list that Tid deserializes from an embedded JSON resource:
 * descriptive metadata strings plus the list of registered designers.
 */
using System.Collections.Generic;

namespace HarmonyCommon.Models.ElectronicProductCode.Mdid;

public class EpcMdidList
{
    public string? Name { get; set; } //"EPCglobal Tag MDIDs",
    public string? Publisher { get; set; } //"GS1",
    public string? Version { get; set; } //"1.0",
    public string? SourceUrl { get; set; } //"https://www.gs1.org/epcrfid/tid",
    public string? Email { get; set; }

    public List<RegisteredMaskDesigner>? RegisteredMaskDesigners { get; set; }
}
