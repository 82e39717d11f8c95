/*
 * Defines the object model that XmlSerializer maps to and from reader-management XML messages.
 * Command is the root for outgoing messages and Reply is the root for incoming ones. Each root can
 * hold a readerDevice element in one of two namespaces. Under the urn:motorfid:rm:xsd:1 one, every
 * non-null property becomes its own operation element, and nested returnValue, list and value
 * classes mirror the XML nesting. Command and Reply share the same operation classes, so one class
 * carries both what is written and what is read back. Reference members left null are omitted on
 * write and stay null when absent on read, while int, bool and DateTime members are always
 * written.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

#pragma warning disable 1591

namespace HarmonyReaderCommon.Peripherals.Zebra.FxRfid.RM
{
    /// <summary>
    /// XmlSerializer takes this root name and namespace only when a Command is the object passed to
    /// Serialize. The output root is &lt;command&gt; in urn:epcglobal:rm:xsd:1.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "command", Namespace = "urn:epcglobal:rm:xsd:1")]
    public class Command
    {
        /// <summary>
        /// Being an int, id is always written, as 0 if never set. Reply declares an id element with
        /// the same name and namespace.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "id", Namespace = "urn:epcglobal:rm:xsd:1")]
        public int Id { get; set; }
        /// <summary>
        /// This property and the next share the element name readerDevice and differ only by
        /// namespace. XmlSerializer tells them apart by namespace, so on read a readerDevice in
        /// urn:motorfid:rm:xsd:1 lands here and one in urn:epcglobal:rm:xsd:1 lands in the next
        /// property. If both are set, both elements are written.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "readerDevice", Namespace = "urn:motorfid:rm:xsd:1")]
        public ReaderDeviceMotoRfid ReaderDeviceMotoRfid { get; set; }
        
        /// <summary>
        /// Only getNTPServers is modelled under this namespace's readerDevice. Leave it null to
        /// omit the element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "readerDevice", Namespace = "urn:epcglobal:rm:xsd:1")]
        public ReaderDeviceEpcGlobal ReaderDeviceEpcGlobal { get; set; }
        /// <summary>
        /// Because it defaults to "" rather than null, an empty &lt;targetName/&gt; is emitted
        /// unless null is assigned explicitly.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "targetName", Namespace = "urn:epcglobal:rm:xsd:1")]
        public string TargetName { get; set; } = "";
        /// <summary>
        /// The value is taken when the Command object is constructed, not when it is serialized, so
        /// a Command built early and sent later carries its construction time. Its Kind is Utc, so
        /// XmlSerializer writes it with a trailing Z. The attribute namespace differs from the
        /// element namespace, so it is written with its own prefix.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "creationDate", Namespace = "urn:epcglobal:xsd:1")]
        public DateTime CreationDate { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// Written as an attribute on every command, with "0.0" unless overridden.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "schemaVersion", Namespace = "urn:epcglobal:xsd:1")]
        public string SchemaVersion { get; set; } = "0.0";
        /// <summary>
        /// The namespace is the XML Schema instance namespace, so this becomes xsi:schemaLocation.
        /// Its value is a namespace and a location separated by a single space, as that attribute's
        /// format expects.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "schemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string SchemaLocation { get; set; } =
            "urn:epcglobal:rm:xsd:1 ../../../schemas/RmCommand.xsd";
        
    }

    /// <summary>
    /// This XmlRoot applies only when the type is serialized on its own. As a member of Command or
    /// Reply, the XmlElement on that property decides the name and namespace.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "readerDevice", Namespace = "urn:motorfid:rm:xsd:1")]
    public class ReaderDeviceMotoRfid
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "sessionID", Namespace = "urn:motorfid:rm:xsd:1")]
        public string SessionId { get; set; }
        /// <summary>
        /// Each operation property below is independent. Every non-null one is written as a
        /// separate child of readerDevice, so setting two of them yields two operation elements in
        /// one message.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "doLogin", Namespace = "urn:motorfid:rm:xsd:1")]
        public DoLogin DoLogin { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "getReaderDetails", Namespace = "urn:motorfid:rm:xsd:1")]
        public GetReaderDetails GetReaderDetails { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "getNetworkInterfaceSettings", Namespace = "urn:motorfid:rm:xsd:1")]
        public GetNetworkInterfaceSettings GetNetworkInterfaceSettings { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "getSupportedRegionList", Namespace = "urn:motorfid:rm:xsd:1")]
        public GetSupportedRegionList GetSupportedRegionList { get; set; }
        /// <summary>
        /// The get and set shapes differ. getActiveRegion wraps the region fields in a returnValue
        /// level through ActiveRegion:
        /// &lt;getActiveRegion&gt;&lt;returnValue&gt;&lt;regionName&gt;…. setActiveRegion holds
        /// regionName, standardName, list, doLBT and doHopping directly:
        /// &lt;setActiveRegion&gt;&lt;regionName&gt;….
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "getActiveRegion", Namespace = "urn:motorfid:rm:xsd:1")]
        public ActiveRegion GetActiveRegion { get; set; }
        /// <summary>
        /// ActiveRegionReturnValue has bool members, so doLBT and doHopping are always written
        /// inside setActiveRegion, as false unless set.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "setActiveRegion", Namespace = "urn:motorfid:rm:xsd:1")]
        public ActiveRegionReturnValue SetActiveRegion { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "getRegionStandardList", Namespace = "urn:motorfid:rm:xsd:1")]
        public GetRegionStandardList GetRegionStandardList { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "setUserLED", Namespace = "urn:motorfid:rm:xsd:1")]
        public SetUserLed SetUserLed { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "setNTPConfig", Namespace = "urn:motorfid:rm:xsd:1")]
        public SetNtpConfig SetNtpConfig { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "shutDown", Namespace = "urn:motorfid:rm:xsd:1")]
        public ShutDown ShutDown { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "viewSystemLog", Namespace = "urn:motorfid:rm:xsd:1")]
        public ViewSystemLog ViewSystemLog { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "getCPUUsage", Namespace = "urn:motorfid:rm:xsd:1")]
        public GetCpuUsage GetCpuUsage { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "getRAMUsage", Namespace = "urn:motorfid:rm:xsd:1")]
        public GetRamUsage GetRamUsage { get; set; }
        /// <summary>
        /// The property name and the XML name autostarUserApp differ. Only the attribute string
        /// appears on the wire, so it must match the incoming element exactly for a reply to bind
        /// here.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "autostarUserApp", Namespace = "urn:motorfid:rm:xsd:1")]
        public AutostartUserApp AutostartUserApp { get; set; }
        /// <summary>
        /// This member and the four after it give no Namespace, unlike the siblings above. Their
        /// element namespace is left to XmlSerializer's defaults instead of being pinned here, and
        /// changing that affects which incoming elements bind.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "hasConfigChanged")]
        public HasConfigChanged HasConfigChanged { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "discardConfigChanges")]
        public DiscardConfigChanges DiscardConfigChanges { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "saveConfigChanges")]
        public SaveConfigChanges SaveConfigChanges { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "setFirmwareUpdateParams")]
        public SetFirmwareUpdateParams SetFirmwareUpdateParams { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "doFirmwareUpdate")]
        public DoFirmwareUpdate DoFirmwareUpdate { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "getFirmwareUpdateProgress")]
        public GetFirmwareUpdateProgress GetFirmwareUpdateProgress { get; set; }
    }

    /// <summary>
    /// Credential fields and sessionID live in one class. Null strings are omitted, so an instance
    /// with only username and password set writes only those two children, and a read that finds
    /// only sessionID fills only that property.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "doLogin", Namespace = "urn:motorfid:rm:xsd:1")]
    public class DoLogin
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "username", Namespace = "urn:motorfid:rm:xsd:1")]
        public string Username { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "password", Namespace = "urn:motorfid:rm:xsd:1")]
        public string Password { get; set; }
        /// <summary>
        /// This is kept as a string rather than a bool, so whatever text is assigned is written
        /// verbatim with no true/false formatting.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "forceLogin", Namespace = "urn:motorfid:rm:xsd:1")]
        public string ForceLogin { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "sessionID", Namespace = "urn:motorfid:rm:xsd:1")]
        public string SessionId { get; set; }
    }

    /// <summary>
    /// Every field here is a string, including NumPorts and the power limits. Odd or empty text
    /// therefore deserializes without error, and any numeric parsing is left to the caller.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "getReaderDetails", Namespace = "urn:motorfid:rm:xsd:1")]
    public class GetReaderDetails
    {
        /// <summary>
        /// XML name matching is case-sensitive, so HostName and hostName are different elements.
        /// These capitalized names must stay exactly as written for incoming values to bind.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "HostName", Namespace = "urn:motorfid:rm:xsd:1")]
        public string HostName { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "IPAddress", Namespace = "urn:motorfid:rm:xsd:1")]
        public string IpAddress { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SerialNumber", Namespace = "urn:motorfid:rm:xsd:1")]
        public string SerialNumber { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SoftwareVersion", Namespace = "urn:motorfid:rm:xsd:1")]
        public string SoftwareVersion { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "NumPorts", Namespace = "urn:motorfid:rm:xsd:1")]
        public string NumPorts { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PowerSource", Namespace = "urn:motorfid:rm:xsd:1")]
        public string PowerSource { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "getPOEStatus", Namespace = "urn:motorfid:rm:xsd:1")]
        public string GetPoeStatus { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "genericData", Namespace = "urn:motorfid:rm:xsd:1")]
        public string GenericData { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "minTxPowerSupported", Namespace = "urn:motorfid:rm:xsd:1")]
        public string MinTxPowerSupported { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "maxTxPowerSupported", Namespace = "urn:motorfid:rm:xsd:1")]
        public string MaxTxPowerSupported { get; set; }
    }

    /// <summary>
    /// All members are strings. Boolean-looking elements such as isDHCPEnabled are not parsed, so
    /// "true", "1" or "" all come through as plain text.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "getNetworkInterfaceSettings", Namespace = "urn:motorfid:rm:xsd:1")]
    public class GetNetworkInterfaceSettings
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Interface", Namespace = "urn:motorfid:rm:xsd:1")]
        public string Interface { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "IPAddress", Namespace = "urn:motorfid:rm:xsd:1")]
        public string IpAddress { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "isDHCPEnabled", Namespace = "urn:motorfid:rm:xsd:1")]
        public string IsDhcpEnabled { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "MACAddress", Namespace = "urn:motorfid:rm:xsd:1")]
        public string MacAddress { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SubnetMask", Namespace = "urn:motorfid:rm:xsd:1")]
        public string SubnetMask { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Gateway", Namespace = "urn:motorfid:rm:xsd:1")]
        public string Gateway { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "DNSServer", Namespace = "urn:motorfid:rm:xsd:1")]
        public string DnsServer { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "isCoreConfig", Namespace = "urn:motorfid:rm:xsd:1")]
        public string IsCoreConfig { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "IPVersion", Namespace = "urn:motorfid:rm:xsd:1")]
        public string IpVersion { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "isDHCPv6Enabled", Namespace = "urn:motorfid:rm:xsd:1")]
        public string IsDhcpV6Enabled { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "IPV6Address", Namespace = "urn:motorfid:rm:xsd:1")]
        public string IpV6Address { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "IPV6Suffix", Namespace = "urn:motorfid:rm:xsd:1")]
        public string IpV6Suffix { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "IPV6DNS", Namespace = "urn:motorfid:rm:xsd:1")]
        public string IpV6Dns { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "IPV6GateWay", Namespace = "urn:motorfid:rm:xsd:1")]
        public string IpV6Gateway { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "EnableRAPAckets", Namespace = "urn:motorfid:rm:xsd:1")]
        public string EnableRaPackets { get; set; }
    }

    /// <summary>
    /// Three classes reproduce the nesting getSupportedRegionList &gt; returnValue &gt; list &gt;
    /// value. For example,
    /// &lt;returnValue&gt;&lt;list&gt;&lt;value&gt;A&lt;/value&gt;&lt;value&gt;B&lt;/value&gt;&lt;/list&gt;&lt;/returnValue&gt;
    /// yields ReturnValue.ReturnValueList.Values = ["A", "B"].
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "getSupportedRegionList", Namespace = "urn:motorfid:rm:xsd:1")]
    public class GetSupportedRegionList
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "returnValue", Namespace = "urn:motorfid:rm:xsd:1")]
        public GetSupportedRegionListReturnValue ReturnValue { get; set; }
    }

    /// <summary>
    /// Several classes declare the same XmlRoot name, returnValue or list, in the same namespace.
    /// That causes no clash, because these roots matter only when a type is serialized directly.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "returnValue", Namespace = "urn:motorfid:rm:xsd:1")]
    public class GetSupportedRegionListReturnValue
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "list", Namespace = "urn:motorfid:rm:xsd:1")]
        public GetSupportedRegionListReturnValueList ReturnValueList { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "list", Namespace = "urn:motorfid:rm:xsd:1")]
    public class GetSupportedRegionListReturnValueList
    {
        /// <summary>
        /// XmlElement on a List makes each item a repeated sibling &lt;value&gt; element with no
        /// wrapper of its own. The enclosing &lt;list&gt; element comes from the owning class, and
        /// a null list writes no value elements.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "value", Namespace = "urn:motorfid:rm:xsd:1")]
        public List<string> Values { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "getRegionStandardList", Namespace = "urn:motorfid:rm:xsd:1")]
    public class GetRegionStandardList
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "returnValue", Namespace = "urn:motorfid:rm:xsd:1")]
        public GetRegionStandardListReturnValue ReturnValue { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "regionName", Namespace = "urn:motorfid:rm:xsd:1")]
        public string RegionName { get; set; }
        /// <summary>
        /// RequestChannelList is a bool, so it is always written whenever this object is non-null,
        /// as false when unset. The returnValue subtree and these two elements share one class.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "requestChannelList", Namespace = "urn:motorfid:rm:xsd:1")]
        public bool RequestChannelList { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "returnValue", Namespace = "urn:motorfid:rm:xsd:1")]
    public class GetRegionStandardListReturnValue
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "list", Namespace = "urn:motorfid:rm:xsd:1")]
        public GetRegionStandardListReturnValueList ReturnValueList { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "list", Namespace = "urn:motorfid:rm:xsd:1")]
    public class GetRegionStandardListReturnValueList
    {
        /// <summary>
        /// Unlike the supported-region list, each &lt;value&gt; here is an object whose children
        /// are the ten elements of GetRegionStandardListReturnValueListValue.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "value", Namespace = "urn:motorfid:rm:xsd:1")]
        public List<GetRegionStandardListReturnValueListValue> Values { get; set; }
    }

    /// <summary>
    /// No XmlRoot is declared because this type appears only as a list item. Its element name value
    /// comes from the attribute on Values.
    /// </summary>
    public class GetRegionStandardListReturnValueListValue
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "standardName", Namespace = "urn:motorfid:rm:xsd:1")]
        public string StandardName { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "frequencyBand", Namespace = "urn:motorfid:rm:xsd:1")]
        public string FrequencyBand { get; set; }
        /// <summary>
        /// Frequencies, channel counts and widths are kept as strings. Converting them to numbers,
        /// and handling empty text, is left to whoever reads them.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "startFrequency", Namespace = "urn:motorfid:rm:xsd:1")]
        public string StartFrequency { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "stopFrequency", Namespace = "urn:motorfid:rm:xsd:1")]
        public string StopFrequency { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "numberOfChannels", Namespace = "urn:motorfid:rm:xsd:1")]
        public string NumberOfChannels { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "channelWidth", Namespace = "urn:motorfid:rm:xsd:1")]
        public string ChannelWidth { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "isChannelSelectionSupported", Namespace = "urn:motorfid:rm:xsd:1")]
        public string IsChannelSelectionSupported { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "isLBTConfigurable", Namespace = "urn:motorfid:rm:xsd:1")]
        public string IsLbtConfigurable { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "isHoppingConfigurable", Namespace = "urn:motorfid:rm:xsd:1")]
        public string IsHoppingConfigurable { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "channelsSupported", Namespace = "urn:motorfid:rm:xsd:1")]
        public string ChannelsSupported { get; set; }
    }

    /// <summary>
    /// This class exists only to add the returnValue level under getActiveRegion.
    /// </summary>
    public class ActiveRegion
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "returnValue", Namespace = "urn:motorfid:rm:xsd:1")]
        public ActiveRegionReturnValue ReturnValue { get; set; }
    }

    public class ActiveRegionReturnValue
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "regionName", Namespace = "urn:motorfid:rm:xsd:1")]
        public string RegionName { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "standardName", Namespace = "urn:motorfid:rm:xsd:1")]
        public string StandardName { get; set; }
        /// <summary>
        /// This element is named list but holds channelUsed items rather than value items:
        /// &lt;list&gt;&lt;channelUsed&gt;…&lt;/channelUsed&gt;&lt;channelUsed&gt;…&lt;/channelUsed&gt;&lt;/list&gt;.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "list", Namespace = "urn:motorfid:rm:xsd:1")]
        public ActiveRegionReturnValueChannelUsedList ChannelsUsedList { get; set; }
        /// <summary>
        /// These bools are not nullable. On read, a missing doLBT or doHopping leaves false, which
        /// cannot be told apart from an explicit false, and on write both are always emitted.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "doLBT", Namespace = "urn:motorfid:rm:xsd:1")]
        public bool DoLbt { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "doHopping", Namespace = "urn:motorfid:rm:xsd:1")]
        public bool DoHopping { get; set; }
    }

    public class ActiveRegionReturnValueChannelUsedList
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "channelUsed", Namespace = "urn:motorfid:rm:xsd:1")]
        public List<string> ChannelsUsed { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "setUserLED", Namespace = "urn:motorfid:rm:xsd:1")]
    public class SetUserLed
    {
        /// <summary>
        /// Duration is an int and Blink a bool, so both are always written when SetUserLed is set.
        /// A non-numeric duration in incoming XML makes Deserialize throw InvalidOperationException
        /// instead of yielding a value.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ledColor", Namespace = "urn:motorfid:rm:xsd:1")]
        public string LedColor { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "duration", Namespace = "urn:motorfid:rm:xsd:1")]
        public int Duration { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "blink", Namespace = "urn:motorfid:rm:xsd:1")]
        public bool Blink { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "setNTPConfig", Namespace = "urn:motorfid:rm:xsd:1")]
    public class SetNtpConfig
    {
        /// <summary>
        /// The element name Server is capitalized, unlike most names in this namespace, and the
        /// match is case-sensitive.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Server", Namespace = "urn:motorfid:rm:xsd:1")]
        public string Server { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "shutDown", Namespace = "urn:motorfid:rm:xsd:1")]
    public class ShutDown
    {
        /// <summary>
        /// This is always written, so a ShutDown left at its defaults sends restartNeeded as false.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "restartNeeded", Namespace = "urn:motorfid:rm:xsd:1")]
        public bool RestartNeeded { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "viewSystemLog", Namespace = "urn:motorfid:rm:xsd:1")]
    public class ViewSystemLog
    {
        /// <summary>
        /// On read, systemLogContent arrives as one string holding whatever text the element
        /// contains. filterRules is a nested element with its own children.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "filterRules", Namespace = "urn:motorfid:rm:xsd:1")]
        public FilterRules FilterRules { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "systemLogContent", Namespace = "urn:motorfid:rm:xsd:1")]
        public string SystemLogContent { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "filterRules", Namespace = "urn:motorfid:rm:xsd:1")]
    public class FilterRules
    {
        /// <summary>
        /// Both ints are always emitted when FilterRules is non-null, as 0 if not set. Non-numeric
        /// text in these elements makes deserialization throw.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "applyFilterSettings", Namespace = "urn:motorfid:rm:xsd:1")]
        public int ApplyFilterSettings { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "minimumSeverity", Namespace = "urn:motorfid:rm:xsd:1")]
        public int MinimumSeverity { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "processFilterString", Namespace = "urn:motorfid:rm:xsd:1")]
        public string ProcessFilterString { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "getCPUUsage", Namespace = "urn:motorfid:rm:xsd:1")]
    public class GetCpuUsage
    {
        /// <summary>
        /// The values stay strings, so any units or percent signs in the incoming text pass through
        /// unchanged.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "user", Namespace = "urn:motorfid:rm:xsd:1")]
        public string User { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "system", Namespace = "urn:motorfid:rm:xsd:1")]
        public string System { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "getRAMUsage", Namespace = "urn:motorfid:rm:xsd:1")]
    public class GetRamUsage
    {
        /// <summary>
        /// As with CPU usage, total, used and free are raw text, and any arithmetic on them needs
        /// parsing first.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "total", Namespace = "urn:motorfid:rm:xsd:1")]
        public string Total { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "used", Namespace = "urn:motorfid:rm:xsd:1")]
        public string Used { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "free", Namespace = "urn:motorfid:rm:xsd:1")]
        public string Free { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "autostarUserApp", Namespace = "urn:motorfid:rm:xsd:1")]
    public class AutostartUserApp
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "appName", Namespace = "urn:motorfid:rm:xsd:1")]
        public string AppName { get; set; }
        /// <summary>
        /// This is a bool? with no ShouldSerialize method. When it is null, XmlSerializer still
        /// writes the element and marks it xsi:nil="true" instead of omitting it, unlike
        /// HasConfigChanged below.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "autostart", Namespace = "urn:motorfid:rm:xsd:1")]
        public bool? Autostart { get; set; }
    }
    
    public class HasConfigChanged
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "configChanged", Namespace = "urn:motorfid:rm:xsd:1")]
        public bool? ConfigChanged { get; set; }

        /// <summary>
        /// XmlSerializer looks for a public bool method named ShouldSerialize plus the property
        /// name and skips the member when it returns false. With ConfigChanged = null the output is
        /// &lt;hasConfigChanged/&gt; with no nil child. With true the output is
        /// &lt;hasConfigChanged&gt;&lt;configChanged&gt;true&lt;/configChanged&gt;&lt;/hasConfigChanged&gt;.
        /// </summary>
        public bool ShouldSerializeConfigChanged()
        {
            return ConfigChanged != null;
        }
    }

    /// <summary>
    /// This class has no members, so a non-null instance writes an empty
    /// &lt;discardConfigChanges/&gt; and its presence alone is the content. Null omits it.
    /// </summary>
    public class DiscardConfigChanges
    {
        
    }
    
    /// <summary>
    /// Assigning new SaveConfigChanges() emits &lt;saveConfigChanges/&gt;, and there is nothing
    /// else to set.
    /// </summary>
    public class SaveConfigChanges
    {
        
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "setFirmwareUpdateParams", Namespace = "urn:motorfid:rm:xsd:1")]
    public class SetFirmwareUpdateParams
    {
        /// <summary>
        /// The URL, user name and password are plain strings written verbatim into the message.
        /// UpdateAllPartitions is also a string, so its exact text is whatever the caller supplies.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "imageLocationURL", Namespace = "urn:motorfid:rm:xsd:1")]
        public string ImageLocationUrl { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "userName", Namespace = "urn:motorfid:rm:xsd:1")]
        public string Username { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "password", Namespace = "urn:motorfid:rm:xsd:1")]
        public string Password { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "updateAllPartitions", Namespace = "urn:motorfid:rm:xsd:1")]
        public string UpdateAllPartitions { get; set; }
    }

    /// <summary>
    /// This class is memberless, so setting it emits an empty &lt;doFirmwareUpdate/&gt;.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "doFirmwareUpdate", Namespace = "urn:motorfid:rm:xsd:1")]
    public class DoFirmwareUpdate
    {
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "getFirmwareUpdateProgress", Namespace = "urn:motorfid:rm:xsd:1")]
    public class GetFirmwareUpdateProgress
    {
        /// <summary>
        /// All progress values are strings. A missing element leaves its property null, and numeric
        /// progress must be parsed by the caller.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "imageName", Namespace = "urn:motorfid:rm:xsd:1")]
        public string ImageName { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "currentActivity", Namespace = "urn:motorfid:rm:xsd:1")]
        public string CurrentActivity { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "updateProgress", Namespace = "urn:motorfid:rm:xsd:1")]
        public string UpdateProgress { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "overallProgress", Namespace = "urn:motorfid:rm:xsd:1")]
        public string OverallProgress { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "currentStatus", Namespace = "urn:motorfid:rm:xsd:1")]
        public string CurrentStatus { get; set; }
    }

    /// <summary>
    /// Deserializing into Reply needs the root element to be reply in urn:epcglobal:rm:xsd:1. Any
    /// other root name or namespace makes XmlSerializer throw InvalidOperationException.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "reply", Namespace = "urn:epcglobal:rm:xsd:1")]
    public class Reply
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "id", Namespace = "urn:epcglobal:rm:xsd:1")]
        public int Id { get; set; }
        /// <summary>
        /// The result code is kept as text and nothing here interprets it. A reply without
        /// resultCode leaves it null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "resultCode", Namespace = "urn:epcglobal:rm:xsd:1")]
        public string ResultCode { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "readerDevice", Namespace = "urn:motorfid:rm:xsd:1")]
        public ReaderDeviceMotoRfid ReaderDeviceMotoRfid { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "readerDevice", Namespace = "urn:epcglobal:rm:xsd:1")]
        public ReaderDeviceEpcGlobal ReaderDeviceEpcGlobal { get; set; }
        /// <summary>
        /// There is no default here, unlike Command. If the attribute is absent, the value stays
        /// default(DateTime).
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "creationDate", Namespace = "urn:epcglobal:xsd:1")]
        public DateTime CreationDate { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "schemaVersion", Namespace = "urn:epcglobal:xsd:1")]
        public string SchemaVersion { get; set; }
        /// <summary>
        /// This stays null unless the reply contains an error element in urn:epcglobal:rm:xsd:1.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "error", Namespace = "urn:epcglobal:rm:xsd:1")]
        public Error Error { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "error", Namespace = "urn:epcglobal:rm:xsd:1")]
    public class Error
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "name", Namespace = "urn:epcglobal:rm:xsd:1")]
        public string Name { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "description", Namespace = "urn:epcglobal:rm:xsd:1")]
        public string Description { get; set; }
        /// <summary>
        /// This child uses urn:motorfid:rm:xsd:1, unlike name and description. A customErrorCode
        /// element in the epcglobal namespace would not bind here.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "customErrorCode", Namespace = "urn:motorfid:rm:xsd:1")]
        public string CustomErrorCode { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "readerDevice", Namespace = "urn:epcglobal:rm:xsd:1")]
    public class ReaderDeviceEpcGlobal
    {
        /// <summary>
        /// The same returnValue &gt; list &gt; value nesting as the region lists is used, but every
        /// level is in urn:epcglobal:rm:xsd:1. For example,
        /// &lt;getNTPServers&gt;&lt;returnValue&gt;&lt;list&gt;&lt;value&gt;X&lt;/value&gt;&lt;/list&gt;&lt;/returnValue&gt;&lt;/getNTPServers&gt;
        /// fills ReturnValue.ReturnValueList.Values with ["X"].
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "getNTPServers", Namespace = "urn:epcglobal:rm:xsd:1")]
        public GetNtpServers GetNtpServers { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "getNTPServers", Namespace = "urn:epcglobal:rm:xsd:1")]
    public class GetNtpServers
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "returnValue", Namespace = "urn:epcglobal:rm:xsd:1")]
        public GetNtpServersReturnValue ReturnValue { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "returnValue", Namespace = "urn:epcglobal:rm:xsd:1")]
    public class GetNtpServersReturnValue
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "list", Namespace = "urn:epcglobal:rm:xsd:1")]
        public GetNtpServersReturnValueList ReturnValueList { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "list", Namespace = "urn:epcglobal:rm:xsd:1")]
    public class GetNtpServersReturnValueList
    {
        /// <summary>
        /// Each server arrives as one repeated &lt;value&gt; element. Elements in the motorfid
        /// namespace at this level would not bind.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "value", Namespace = "urn:epcglobal:rm:xsd:1")]
        public List<string> Values { get; set; }
    }

}

#pragma warning restore 1591
