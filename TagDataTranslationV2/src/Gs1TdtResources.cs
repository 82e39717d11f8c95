/*
 * Loads GS1 Tag Data Translation reference data from JSON resources embedded in the executing
 * assembly and exposes it through one shared instance. The private constructor runs three loaders
 * in order. Each loader lists the resource names under its own folder prefix, reads each resource
 * as text and deserializes it with Newtonsoft.Json. Schemes are appended to a list, GCP prefix
 * entries fill a prefix-to-length dictionary, and tables E and F are picked out by file name. All
 * of this happens once, when Instance is first initialized.
 */
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using TagDataTranslationV2.Models;

namespace TagDataTranslationV2;

public class Gs1TdtResources
{
    public readonly string DefaultDigitalLinkUriStem;
    private const string BaseGs1FilePath = "TagDataTranslationV2.Gs1Files";

    public List<Scheme> Schemes { get; } = new();
    public Dictionary<string, int> GcpPrefixLengths { get; } = new();

    public EncodingTable EncodingTableE { get; private set; }
    public EncodingTable EncodingTableF { get; private set; }

    private readonly Assembly assembly = Assembly.GetExecutingAssembly();

    private Gs1TdtResources()
    {
        DefaultDigitalLinkUriStem = "https://id.gs1.org";
        LoadSchemes();
        LoadGcpPrefixLengths();
        LoadEncodingTables();
    }

    private void LoadSchemes()
    {
        var schemeResources = GetResourceNames($"{BaseGs1FilePath}.Schemes");
        foreach (var resourceName in schemeResources)
        {
            string jsonContent = ReadEmbeddedResource(resourceName);
            var schemeRoot = JsonConvert.DeserializeObject<EpcTagDataTranslationRoot>(jsonContent);
            Schemes.Add(schemeRoot.EpcTagDataTranslation.Scheme);
        }
    }

    private void LoadGcpPrefixLengths()
    {
        var gcpPrefixResources = GetResourceNames($"{BaseGs1FilePath}.GCPPrefixFormatLists");
        foreach (var resourceName in gcpPrefixResources)
        {
            string jsonContent = ReadEmbeddedResource(resourceName);
            var gcpPrefixRoot = JsonConvert.DeserializeObject<GcpPrefixFormatListRoot>(jsonContent);
            foreach (var entry in gcpPrefixRoot.GcpPrefixFormatList.Entry)
            {
                // Prefixes must be unique across every GCP prefix resource, so a repeated prefix
                // aborts loading instead of letting one length silently replace another.
                if (GcpPrefixLengths.ContainsKey(entry.Prefix))
                {
                    throw new InvalidOperationException($"Conflict detected with key: {entry.Prefix}");
                }

                GcpPrefixLengths.Add(entry.Prefix, entry.GcpLength);
            }
        }
    }

    private void LoadEncodingTables()
    {
        var encodingTableResources = GetResourceNames($"{BaseGs1FilePath}.EncodingTables");
        foreach (var resourceName in encodingTableResources)
        {
            string jsonContent = ReadEmbeddedResource(resourceName);
            var encodingTable = JsonConvert.DeserializeObject<EncodingTable>(jsonContent);

            // Only resources whose names end in these two file names are kept. Any other table is
            // deserialized and then dropped, and if either file is absent its property stays null.
            if (resourceName.EndsWith("TDT_TableF.json"))
            {
                EncodingTableF = encodingTable;
            }
            else if (resourceName.EndsWith("TDT_TableE.json"))
            {
                EncodingTableE = encodingTable;
            }
        }
    }

    private IEnumerable<string> GetResourceNames(string prefix) => 
        this.assembly.GetManifestResourceNames().Where(r => r.StartsWith(prefix));

    private string ReadEmbeddedResource(string resourceName)
    {
        using var stream = this.assembly.GetManifestResourceStream(resourceName);
        // Thrown when the name is not a manifest resource of this assembly.
        if (stream == null) throw new InvalidOperationException($"Embedded resource '{resourceName}' not found.");
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Created by the static initializer, so an exception from any loader surfaces as a
    /// TypeInitializationException the first time Instance is used.
    /// </summary>
    public static Gs1TdtResources Instance { get; } = new();
}
