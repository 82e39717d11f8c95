/*
 * Builds and parses LLRP TLV parameters. Each one is a 32-bit header (six zero reserved bits, a
 * 10-bit type and a 16-bit length counted in bytes) followed by the parameter body. Subclasses
 * supply their body bits through GetParameterValue, and GetBoolList puts the header in front of
 * them. ParseTlvParameter reads a header at a caller-owned cursor, cuts out the body and moves the
 * cursor past it. It then passes the body to the concrete class picked by the type; Custom
 * parameters are picked in two more steps, first by vendor identifier and then by that vendor's
 * subtype. Unknown, undocumented or failing parameters are logged and come back as null, while
 * nonzero reserved bits or a declared length that exceeds the input throw.
 */
using System;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Jadak;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Zebra;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AccessOperation;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Configuration;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Jadak;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Zebra;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Errors;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.General;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceCapabilities;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceConfiguration;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives;
using Serilog;
using GeneralDeviceCapabilitiesParameter =
    HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceCapabilities.GeneralDeviceCapabilitiesParameter;
using TagReportDataParameter =
    HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives.TagReportDataParameter;

// ReSharper disable BuiltInTypeReferenceStyle
// ReSharper disable RedundantNameQualifier

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters
{
    /// <summary>
    /// Base for every parameter that uses the TLV header layout. Concrete subclasses are built from
    /// a body bit list, and they give their own body back through GetParameterValue, which
    /// GetBoolList wraps.
    /// </summary>
    public abstract class TlvParameter : LlrpParameter
    {
        /// <summary>
        /// One shared logger for the class, tagged with the TlvParameter context, so parse messages
        /// from every parameter type are grouped under one source.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext<TlvParameter>();
        
        /// <summary>
        /// Size of the TLV header in bits. The serializer uses it to turn body bits into the byte
        /// length written on the wire, and the parser uses it to turn that byte length back into
        /// body bits.
        /// </summary>
        private static ushort BaseLengthInBits
        { 
            get
            {
                // The three widths must match the counts used when writing (6 reserved, 10 type,
                // BitsIn2Bytes length) and when reading; changing one here without the others puts
                // the body offset out of step.
                const ushort reservedBits = 6;
                const ushort typeBitCount = 10;
                const ushort lengthFieldsBitCount = 16;
                // 6 + 10 + 16 = 32 bits, which is exactly four bytes, so the header adds 4 to
                // every encoded length.
                return reservedBits + typeBitCount + lengthFieldsBitCount;
            }
        }
        
        /// <summary>
        /// Accommodates 10 bits for ParameterType and 16 bits for MessageLength.
        /// </summary>
        public override LlrpListBool GetBoolList()
        {
            // The result is built in header order, so the appends below must stay in this
            // sequence.
            LlrpListBool tlvParameter = new LlrpListBool();
            // The body is asked for first because its size is needed for the length field, which
            // comes before the body.
            LlrpListBool parameterValue = GetParameterValue();
            int parameterValueLength = parameterValue.Length;
            // The length field counts bytes for header and body together. For example, a 64-bit
            // body gives (32 + 64) / 8 = 12. Integer division drops any leftover bits, so the body
            // is expected to be a whole number of bytes.
            int parameterLength = (BaseLengthInBits + (parameterValueLength)) / BitsInByte;
            
            // These six bits must stay zero, because ParseTlvParameter throws on any set bit in
            // this position.
            tlvParameter.AppendReservedBits(6);
            // The type takes the next 10 bits, so only type values up to 1023 fit. This matches
            // the 10-bit read in ParseTlvParameter.
            tlvParameter.AppendObject(ParameterType, 10);
            // Writes the byte count computed above in a field BitsIn2Bytes wide, completing the
            // 32-bit header.
            tlvParameter.AppendObject(parameterLength, BitsIn2Bytes);
            // The body comes last, directly after the header, with no padding.
            tlvParameter.AppendObject(parameterValue);
            return tlvParameter;
        }

        
        /// <summary>
        /// Reads one TLV parameter starting at cursor in parameterValue and returns the concrete
        /// subclass instance, or null when the type is unknown, the length is inconsistent or
        /// construction fails. On return, cursor has moved forward, so a caller can loop over
        /// sibling parameters with one shared cursor. Callers must handle both a null result and
        /// the exceptions thrown for bad reserved bits or an overlong length.
        /// </summary>
        internal static LlrpParameter ParseTlvParameter(LlrpListBool parameterValue, ref int cursor)
        {
            // Kept so the declared length can be checked against where this parameter began, not
            // where the cursor is after reading the header.
            int initialCursor = cursor;
            // Only reads the bits; the cursor is moved by six in one step after the check. Any set
            // bit aborts the parse with an exception, not a null result.
            for (int i = 0; i < 6; i++) // First six bits are reserved, so they are skipped
            {
                if (parameterValue.Array[cursor + i])
                    throw new Exception("First six bits of a TlvParameter SHALL be set to 0");
            }

            // Moves past the reserved bits so the type read below starts at the correct bit.
            cursor += 6;

            // Reads the 10-bit type and advances the cursor by those bits. The cast does not check
            // the value, so a number with no named member still reaches the switch and falls to
            // its default branch.
            ParameterTypeEnum parameterType = (ParameterTypeEnum) parameterValue.ToUshort(ref cursor, 10);
            // Reads the length field with the default width of ToUshort, advancing the cursor.
            // After this the cursor sits at the first body bit, which is where GetRange slices
            // from below.
            ushort parameterLength = parameterValue.ToUshort(ref cursor);

            // Total bit count of the whole input list, not just what remains after this
            // parameter's start.
            int availableBitCount = parameterValue.Length;
            // Compares the declared length plus the start position against the list length. When
            // it is larger, this branch logs a warning and throws, so the caller gets an exception
            // here rather than null.
            if (parameterLength + initialCursor > availableBitCount)
            {
                Log.Warning("Parameter length is shorter than expected; available: {Length}, needs {Needs}", availableBitCount, parameterLength + initialCursor);
                // At this point the cursor has already moved past the header, so a caller that
                // catches the exception sees the cursor left there.
                throw new Exception();
            }

            // Turns the byte length back into body bits by removing the header. For example, a
            // length of 12 gives 12 * 8 - 32 = 64 body bits. A length below 4 gives a negative
            // value, which the next check rejects.
            int bitLength = (parameterLength * BitsInByte) - TlvParameter.BaseLengthInBits;
            // Rejects a negative cursor, a declared length too short to hold the header, or a body
            // that would run past the end of the input. In all three cases the method returns null
            // instead of throwing, and the cursor stays just past the header.
            if (cursor < 0 || bitLength < 0 || cursor + bitLength > parameterValue.Length)
            {
                Log.Error("Error in getting TLV Parameter with cursor {Cursor} and length {Length} from parameter value with length {ParameterValueLength}", cursor, availableBitCount, parameterValue.Length);
                // The cursor is not moved past a body here, so a caller looping over parameters
                // resumes right after this header.
                return null;
            }

            // The body is copied out as its own list, so each parameter constructor sees only its
            // own bits, starting at index zero.
            LlrpListBool parameterBody = parameterValue.GetRange(cursor, bitLength);
            // The cursor moves past the body before any constructor runs. Because of this, a
            // constructor that throws inside the try block below still leaves the caller's cursor
            // at the next parameter.
            cursor += bitLength;

            // Constructor exceptions are caught so that one malformed parameter comes back as
            // null, with a log entry, instead of stopping the caller's parse.
            try
            {
                // Each case passes the sliced body to the matching class constructor. The header
                // has already been used up, so the constructors only decode fields. To support a
                // new standard parameter, add a case here with its ParameterTypeEnum member.
                switch (parameterType)
                {
                    // -- General --------------------------------------------------------------
                    case ParameterTypeEnum.UtcTimestamp:
                        // A single case returns directly, so there is no fall-through between
                        // types. The cases are grouped by area, and an area may appear more than
                        // once in the list.
                        return new UtcTimestampParameter(parameterBody);

                    // -- ReportsNotificationsAndKeepAlives -------------------------------------
                    case ParameterTypeEnum.ReaderEventNotificationData:
                        return new ReaderEventNotificationDataParameter(parameterBody);
                    case ParameterTypeEnum.ConnectionAttemptEvent:
                        return new ConnectionAttemptEventParameter(parameterBody);

                    // -- Errors ----------------------------------------------------------------
                    case ParameterTypeEnum.LlrpStatus:
                        return new LlrpStatusParameter(parameterBody);
                    
                    // -- ReaderDeviceCapabilities ----------------------------------------------
                    case ParameterTypeEnum.GeneralDeviceCapabilities:
                        return new GeneralDeviceCapabilitiesParameter(parameterBody);
                    case ParameterTypeEnum.ReceiveSensitivityTableEntry:
                        return new ReceiveSensitivityTableEntryParameter(parameterBody);
                    case ParameterTypeEnum.GpioCapabilities:
                        return new GpioCapabilitiesParameter(parameterBody);
                    case ParameterTypeEnum.PerAntennaAirProtocol:
                        return new PerAntennaAirProtocolParameter(parameterBody);
                    case ParameterTypeEnum.LlrpCapabilities:
                        return new LlrpCapabilitiesParameter(parameterBody);
                    case ParameterTypeEnum.RegulatoryCapabilities:
                        return new RegulatoryCapabilitiesParameter(parameterBody);
                    case ParameterTypeEnum.UhfBandCapabilities:
                        return new UhfBandCapabilitiesParameter(parameterBody);
                    case ParameterTypeEnum.TransmitPowerLevelTableEntry:
                        return new TransmitPowerLevelTableEntryParameter(parameterBody);
                    case ParameterTypeEnum.FrequencyInformation:
                        return new FrequencyInformationParameter(parameterBody);
                    case ParameterTypeEnum.FixedFrequencyTable:
                        return new FixedFrequencyTableParameter(parameterBody);
                    
                    // -- AirProtocol - C1G2 ----------------------------------------------------
                    case ParameterTypeEnum.C1G2UhfrfModeTable:
                        return new C1G2UhfRfModeTableParameter(parameterBody);
                    case ParameterTypeEnum.C1G2UhfrfModeTableEntry:
                        return new C1G2UhRfModeTableEntryParameter(parameterBody);
                    case ParameterTypeEnum.C1G2LlrpCapabilities:
                        return new C1G2LlrpCapabilitiesParameter(parameterBody);

                    // -- Errors ----------------------------------------------------------------
                    case ParameterTypeEnum.ParameterError:
                        return new ParameterErrorParameter(parameterBody);
                    case ParameterTypeEnum.FieldError:
                        return new FieldErrorParameter(parameterBody);
                        
                    // -- ReaderOperation -------------------------------------------------------
                    case ParameterTypeEnum.RoSpec:
                        return new RoSpecParameter(parameterBody);
                    case ParameterTypeEnum.RoBoundarySpec:
                        return new RoBoundarySpecParameter(parameterBody);
                    case ParameterTypeEnum.RoSpecStartTrigger:
                        return new RoSpecStartTriggerParameter(parameterBody);
                    case ParameterTypeEnum.RoSpecStopTrigger:
                        return new RoSpecStopTriggerParameter(parameterBody);
                    case ParameterTypeEnum.AiSpec:
                        return new AiSpecParameter(parameterBody);
                    case ParameterTypeEnum.AiSpecStopTrigger:
                        return new AiSpecStopTriggerParameter(parameterBody);

                    // -- AccessOperation -------------------------------------------------------
                    case ParameterTypeEnum.AccessSpec:
                        return new AccessSpecParameter(parameterBody);
                    case ParameterTypeEnum.AccessSpecStopTrigger:
                        return new AccessSpecStopTriggerParameter(parameterBody);
                    case ParameterTypeEnum.AccessCommand:
                        return new AccessCommandParameter(parameterBody);
                    
                    // -- AirProtocol - C1G2 ----------------------------------------------------
                    case ParameterTypeEnum.C1G2TagSpec:
                        return new C1G2TagSpecParameter(parameterBody);
                    case ParameterTypeEnum.C1G2TargetTag:
                        return new C1G2TargetTagParameter(parameterBody);

                    // -- ReaderOperation -------------------------------------------------------
                    case ParameterTypeEnum.InventoryParameterSpec:
                        return new InventoryParameterSpecParameter(parameterBody);
                        
                    // -- ReportsNotificationsAndKeepAlives -------------------------------------
                    case ParameterTypeEnum.TagReportData:
                        // Uses the ReportsNotificationsAndKeepAlives TagReportDataParameter
                        // through the using alias at the top, not another class of the same name.
                        return new TagReportDataParameter(parameterBody);

                    // -- ReaderDeviceConfiguration ---------------------------------------------
                    case ParameterTypeEnum.Identification:
                        return new IdentificationParameter(parameterBody);
                    case ParameterTypeEnum.AntennaProperties:
                        return new AntennaPropertiesParameter(parameterBody);

                    // -- Configuration ---------------------------------------------------------
                    case ParameterTypeEnum.AntennaConfiguration:
                        return new AntennaConfigurationParameter(parameterBody);
                        
                    // -- ReportsNotificationsAndKeepAlives -------------------------------------
                    case ParameterTypeEnum.ReaderEventNotificationSpec:
                        return new ReaderEventNotificationSpecParameter(parameterBody);
                    case ParameterTypeEnum.RoReportSpec:
                        return new RoReportSpecParameter(parameterBody);

                    // -- Configuration ---------------------------------------------------------
                    case ParameterTypeEnum.RfReceiver:
                        return new RfReceiverParameter(parameterBody);
                    case ParameterTypeEnum.RfTransmitter:
                        return new RfTransmitterParameter(parameterBody);
                    
                    // -- AirProtocol - C1G2 ----------------------------------------------------
                    case ParameterTypeEnum.C1G2InventoryCommand:
                        return new C1G2InventoryCommandParameter(parameterBody);
                    
                    // -- ReportsNotificationsAndKeepAlives -------------------------------------
                    case ParameterTypeEnum.EventNotificationState:
                        return new EventNotificationStateParameter(parameterBody);
                    case ParameterTypeEnum.TagReportContentSelector:
                        return new TagReportContentSelectorParameter(parameterBody);
                    case ParameterTypeEnum.AccessReportSpec:
                        return new AccessReportSpecParameter(parameterBody);

                    // -- ReaderDeviceConfiguration ---------------------------------------------
                    case ParameterTypeEnum.LlrpConfigurationStateValue:
                        return new LlrpConfigurationStateValueParameter(parameterBody);
                    case ParameterTypeEnum.KeepaliveSpec:
                        return new KeepaliveSpecParameter(parameterBody);
                    case ParameterTypeEnum.GpiPortCurrentState:
                        return new GpiPortCurrentStateParameter(parameterBody);
                    case ParameterTypeEnum.GpoWriteData:
                        return new GpoWriteDataParameter(parameterBody);
                    
                    // -- ReportsNotificationsAndKeepAlives -------------------------------------
                    case ParameterTypeEnum.EventsAndReports:
                        return new EventsAndReportsParameter(parameterBody);
                    
                    // -- AirProtocol - C1G2 ----------------------------------------------------
                    case ParameterTypeEnum.C1G2RfControl:
                        return new C1G2RfControlParameter(parameterBody);
                    case ParameterTypeEnum.C1G2SingulationControl:
                        return new C1G2SingulationControlParameter(parameterBody);
                    
                    // -- ReaderDeviceCapabilities ----------------------------------------------
                    case ParameterTypeEnum.FrequencyHopTable:
                        return new FrequencyHopTableParameter(parameterBody);
                    
                    // -- AirProtocol - C1G2 ----------------------------------------------------
                    case ParameterTypeEnum.C1G2TagInventoryStateAwareSingulationAction:
                        return new C1G2TagInventoryStateAwareSingulationActionParameter(parameterBody);
                    case ParameterTypeEnum.C1G2Filter:
                        return new C1G2FilterParameter(parameterBody);
                    case ParameterTypeEnum.C1G2Write:
                        return new C1G2WriteParameter(parameterBody);
                    case ParameterTypeEnum.C1G2Read:
                        return new C1G2ReadParameter(parameterBody);
                    case ParameterTypeEnum.C1G2Kill:
                        return new C1G2KillParameter(parameterBody);
                    case ParameterTypeEnum.C1G2TagInventoryStateAwareFilterAction:
                        // These two filter-action cases build classes whose names lack the
                        // Parameter suffix, so search for the exact class name when tracing them.
                        return new C1G2TagInventoryStateAwareFilterAction(parameterBody);
                    case ParameterTypeEnum.C1G2TagInventoryStateUnawareFilterAction:
                        return new C1G2TagInventoryStateUnawareFilterAction(parameterBody);
                    case ParameterTypeEnum.C1G2TagInventoryMask:
                        return new C1G2TagInventoryMaskParameter(parameterBody);

                    // -- ReportsNotificationsAndKeepAlives -------------------------------------
                    case ParameterTypeEnum.EpcData:
                        return new EpcDataParameter(parameterBody);
                    case ParameterTypeEnum.HoppingEvent:
                        return new HoppingEventParameter(parameterBody);
                    case ParameterTypeEnum.AiSpecEvent:
                        return new AiSpecEventParameter(parameterBody);
                    case ParameterTypeEnum.RoSpecEvent:
                        return new RoSpecEventParameter(parameterBody);
                    case ParameterTypeEnum.ReportBufferLevelWarningEvent:
                        return new ReportBufferLevelWarningEventParameter(parameterBody);
                    case ParameterTypeEnum.ReportBufferOverflowErrorEvent:
                        return new ReportBufferOverflowErrorEventParameter(parameterBody);
                    case ParameterTypeEnum.ReaderExceptionEvent:
                        return new ReaderExceptionEventParameter(parameterBody);
                    case ParameterTypeEnum.AntennaEvent:
                        return new AntennaEventParameter(parameterBody);
                    case ParameterTypeEnum.ConnectionCloseEvent:
                        return new ConnectionCloseEventParameter(parameterBody);

                    // -- AirProtocol - C1G2 ----------------------------------------------------
                    case ParameterTypeEnum.C1G2EpcMemorySelector:
                        return new C1G2EpcMemorySelectorParameter(parameterBody);

                    // -- ReportsNotificationsAndKeepAlives -------------------------------------
                    case ParameterTypeEnum.GpiEvent:
                        return new GpiEventParameter(parameterBody);
                    
                    // -- AirProtocol - C1G2 ----------------------------------------------------
                    case ParameterTypeEnum.C1G2ReadOpSpecResult:
                        return new C1G2ReadOpSpecResultParameter(parameterBody);
                    case ParameterTypeEnum.C1G2WriteOpSpecResult:
                        return new C1G2WriteOpSpecResultParameter(parameterBody);
                    case ParameterTypeEnum.C1G2KillOpSpecResult:
                        return new C1G2KillOpSpecResultParameter(parameterBody);

                    // -- ReaderOperation -------------------------------------------------------
                    case ParameterTypeEnum.TagObservationTrigger:
                        return new TagObservationTriggerParameter(parameterBody);
                    case ParameterTypeEnum.GpiTriggerValue:
                        return new GpiTriggerValueParameter(parameterBody);

                    // -- Custom ----------------------------------------------------------------
                    case ParameterTypeEnum.Custom:
                        // The generic custom class is built only to read the vendor identifier
                        // from the body. The same body list is then passed to the vendor and
                        // subtype classes, so each of them decodes the vendor fields again from
                        // the start.
                        CustomParameter customParameter =  new CustomParameter(parameterBody);
                        // Parameter body is the same obj as is given to the Custom Parameter Class,
                        // and cursor has been adjusted by parsing the header
                        // so now cursor is at the start of the body data.
                        switch (customParameter.VendorIdentifier)
                        {
                            // -- Zebra -------------------------------------------------------
                            case VendorIdentifierEnum.Zebra:
                                // A second decode, done only to get the Zebra subtype; the final
                                // parameter object is built again from the same body in the case
                                // below.
                                ZebraCustomParameter zebraCustomParameter = new ZebraCustomParameter(parameterBody);
                                // Each listed subtype returns its own class. Every branch returns,
                                // so control never falls into the Jadak case.
                                switch (zebraCustomParameter.ParameterSubtype)
                                {
                                    case ZebraCustomParameterSubtypeEnum.MotoGeneralCapabilities:
                                        return new MotoGeneralCapabilitiesParameter(parameterBody);
                                    case ZebraCustomParameterSubtypeEnum.MotoAdvancedCapabilities:
                                        return new MotoAdvancedCapabilitiesParameter(parameterBody);
                                    case ZebraCustomParameterSubtypeEnum.MotoTagPhase:
                                        return new MotoTagPhaseParameter(parameterBody);
                                    case ZebraCustomParameterSubtypeEnum.MotoAntennaConfig:
                                        return new MotoAntennaConfigParameter(parameterBody);
                                    case ZebraCustomParameterSubtypeEnum.MotoTagReportContentSelector:
                                        return new MotoTagReportContentSelector(parameterBody);
                                    case ZebraCustomParameterSubtypeEnum.MotoAntennaStopCondition:
                                        return new MotoAntennaStopConditionParameter(parameterBody);
                                    case ZebraCustomParameterSubtypeEnum.MotoAntennaPhysicalPortConfig:
                                        return new MotoAntennaPhysicalPortConfigParameter(parameterBody);
                                    case ZebraCustomParameterSubtypeEnum.MotoAntennaQueryConfig:
                                        return new MotoAntennaQueryConfigParameter(parameterBody);
                                    case ZebraCustomParameterSubtypeEnum.MotoAutonomousState:
                                        return new MotoAutonomousStateParameter(parameterBody);
                                    case ZebraCustomParameterSubtypeEnum.MotoC1G2Authenticate:
                                        return new MotoC1G2AuthenticateParameter(parameterBody);
                                    case ZebraCustomParameterSubtypeEnum.MotoC1G2AuthenticateOpSpecResult:
                                        return new MotoC1G2AuthenticateOpSpecResultParameter(parameterBody);
                                    // These two subtypes are recognized but have no class. They
                                    // log at Information level and give null, the same result as
                                    // an unknown subtype.
                                    case ZebraCustomParameterSubtypeEnum.MotoCommandCenterCreateConnection:
                                    case ZebraCustomParameterSubtypeEnum.MotoCommandCenterCloseConnection:
                                        Log.Information("Custom Zebra parameter; undocumented: {ParameterSubType}", zebraCustomParameter.ParameterSubtype);
                                        return null;
                                    // Unlisted Zebra subtypes also give null, logged at
                                    // Information level, so they are skipped quietly rather than
                                    // reported as errors.
                                    default:
                                        Log.Information("Custom Zebra parameter; ParameterSubtype unknown: {ParameterSubType}", zebraCustomParameter.ParameterSubtype);
                                        return null;
                                }
                            // -- Jadak -------------------------------------------------------
                            case VendorIdentifierEnum.Jadak:
                                // Decoded only to read the Jadak subtype before building the
                                // specific class from the same body.
                                JadakCustomParameter jadakCustomParameter = new JadakCustomParameter(parameterBody);
                                // Jadak has a single supported subtype; any other value is logged
                                // and gives null.
                                if (jadakCustomParameter.ParameterSubtype == JadakParameterSubtypeEnum.CustomProtocolId)
                                {
                                    return new JadakCustomProtocolIdParameter(parameterBody);
                                }
                                // Information level, like the other vendors' unknown subtypes, so
                                // unsupported Jadak parameters do not show up as warnings.
                                Log.Information("Custom Jadak parameter; ParameterSubtype unknown: {ParameterSubType}", jadakCustomParameter.ParameterSubtype);
                                return null;

                            // -- Impinj ------------------------------------------------------
                            case VendorIdentifierEnum.Impinj:
                                // Decoded only to read the Impinj subtype; each matching case then
                                // builds its class from the same body list.
                                ImpinjCustomParameter impinjCustomParameter = new ImpinjCustomParameter(parameterBody);
                                // To support another Impinj extension, add its subtype here;
                                // subtypes that are not listed end in the default branch and give
                                // null.
                                switch (impinjCustomParameter.ParameterSubtype)
                                {
                                    case ImpinjCustomParameterSubtypeEnum.DetailedVersion:
                                        return new ImpinjDetailedVersionParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.FrequencyCapabilities:
                                        return new ImpinjFrequencyCapabilitiesParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.InventorySearchMode:
                                        return new ImpinjInventorySearchModeParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.PeakRssi:
                                        return new ImpinjPeakRssiParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.RfPhaseAngle:
                                        return new ImpinjRfPhaseAngleParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.TagReportContentSelector:
                                        return new ImpinjTagReportContentSelectorParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.EnableSerializedTid:
                                        return new ImpinjEnableSerializedTidParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.LowDutyCycle:
                                        return new ImpinjLowDutyCycleParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.EnableRfPhaseAngle:
                                        return new ImpinjEnableRfPhaseAngleParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.ExtendedTagInformation:
                                        return new ImpinjExtendedTagInformationParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.DirectionReportData:
                                        return new ImpinjDirectionReportDataParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.ReportBufferConfiguration:
                                        return new ImpinjReportBufferConfigurationParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.FixedFrequencyList:
                                        return new ImpinjFixedFrequencyListParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.InventoryConfiguration:
                                        return new ImpinjInventoryConfigurationParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.IntelligentAntennaManagement:
                                        return new ImpinjIntelligentAntennaManagementParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.RfPowerSweep:
                                        return new ImpinjRfPowerSweepParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.TagFilterVerificationConfiguration:
                                        return new ImpinjTagFilterVerificationConfigurationParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.EnableTagPopulationEstimationAlgorithm:
                                        return new ImpinjEnableTagPopulationEstimationAlgorithmParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.EnablePeakRssi:
                                        return new ImpinjEnablePeakRssiParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.EnableGpsCoordinates:
                                        return new ImpinjEnableGpsCoordinatesParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.EnableOptimizedRead:
                                        return new ImpinjEnableOptimizedReadParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.EnableRfDopplerFrequency:
                                        return new ImpinjEnableRfDopplerFrequencyParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.EnableTxPower:
                                        return new ImpinjEnableTxPowerParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.ReaderTemperature:
                                        return new ImpinjReaderTemperatureParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.EnableXpcWords:
                                        return new ImpinjEnableXpcWordsParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.SubRegulatoryRegion:
                                        return new ImpinjSubRegulatoryRegionParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.GpiDebounceConfiguration:
                                        return new ImpinjGpiDebounceConfiguration(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.LinkMonitorConfiguration:
                                        return new ImpinjLinkMonitorConfigurationParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.AccessSpecConfiguration:
                                        return new ImpinjAccessSpecConfigurationParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.OpSpecRetryCount:
                                        return new ImpinjOpSpecRetryCountParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.BlockWriteWordCount:
                                        return new ImpinjBlockWriteWordCountParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.AdvancedGpoConfiguration:
                                        return new ImpinjAdvancedGpoConfigurationParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.Authenticate:
                                        return new ImpinjAuthenticateParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.AuthenticateOpSpecResult:
                                        return new ImpinjAuthenticateOpSpecResultParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.ImpinjCustomSearchModeConfig:
                                        return new ImpinjCustomSearchModeConfigParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.ImpinjCustomSelect:
                                        return new ImpinjCustomSelectParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.ImpinjSelectRfMode:
                                        return new ImpinjSelectRfModeParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.ImpinjSelectTransmitPower:
                                        return new ImpinjSelectTransmitPowerParameter(parameterBody);
                                    case ImpinjCustomParameterSubtypeEnum.ImpinjCustomMicrocycle:
                                        return new ImpinjCustomMicrocycleParameter(parameterBody);
                                    // These four subtypes are recognized but have no class; they
                                    // share one Information log and give null.
                                    case ImpinjCustomParameterSubtypeEnum.ReducedPowerFrequencyList:
                                    case ImpinjCustomParameterSubtypeEnum.GpsNmeaSentences:
                                    case ImpinjCustomParameterSubtypeEnum.AntennaConfiguration:
                                    case ImpinjCustomParameterSubtypeEnum.HubConfiguration:
                                        Log.Information("Custom Impinj parameter; undocumented: {ParameterSubType}", impinjCustomParameter.ParameterSubtype);
                                        return null;
                                    // Unlisted Impinj subtypes are logged with their raw value and
                                    // give null, so the caller skips them.
                                    default:
                                        Log.Information("Custom Impinj parameter; ParameterSubtype unknown: {ParameterSubType}", impinjCustomParameter.ParameterSubtype);
                                        return null;
                                }
                            // ---------------
                            default:  
                                // An unrecognized vendor is logged at Warning level, one step
                                // above unknown subtypes, and the parameter gives null.
                                Log.Warning("Custom parameter; Vendor unknown: {VendorIdentifier}", customParameter.VendorIdentifier);
                                return null;
                        }
                    // Standard types without a case end here. They are logged with the type value
                    // and give null, while the cursor has already moved past their body.
                    default:
                        Log.Warning("TLV parameter not found: {ParameterType}", parameterType);
                        return null;
                }
            }
            catch (Exception ex)
            {
                // Logs the exception with the type that failed. The null result matches the other
                // failure paths, so callers need only one check.
                Log.Error(ex, "Error in parsing TLV parameter: {ParameterType}", parameterType);
                return null;
            }
        }
    }
}
