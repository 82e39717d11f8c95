namespace HarmonyCommon.Models.ReadPoints.Actions;

/// <summary>
/// Default is Pending because it is the first member, so a new result reads as not yet executed
/// until set.
/// </summary>
public enum RfidAccessResultType
{
    /// <summary>
    /// Access operation not executed yet
    /// </summary>
    Pending,
    
    /// <summary>
    /// An operation was successful 
    /// </summary>
    Success,
    
    // readerX = Decodings at https://developer.zebra.com/content/epc-uhf-air-protocol-commands-edm

    /// <summary>
    /// No tag found error (EK0xE0421)
    /// </summary>
    ReaderNoTagFoundError,
    
    /// <summary>
    /// Non-specific error (EK0xE0500)
    /// </summary>
    ReaderNonSpecificError,
    
    /// <summary>
    /// Unlike its neighbours, this reader error carries no code in a comment.
    /// </summary>
    ReaderTimeoutError,
    
    /// <summary>
    /// Incorrect password error (EK0xE0411)
    /// </summary>
    ReaderIncorrectPasswordError,
    
    /// <summary>
    /// No response from tag error (EK0xE0408)
    /// </summary>
    ReaderNoResponseFromTagError,
    
    // tagX = Decodings at https://developer.zebra.com/content/identification-ic-driver-functions-reference-schema#heading_identification_ic_driversdatasources_zebra_r_rfid_rashgetalltagsaccessinfozebra_r_rfid_ralhwcurrenttagaccessinfozebra_r_rfid_ralhwcompletedtagaccessinfozebra_r_rfid_raltagaccessoperationsaccesscommandstatuscode
    
    /// <summary>
    /// Other error
    /// </summary>
    TagOtherError,
    
    /// <summary>
    /// Not Supported (0x00)
    /// </summary>
    TagNotSupportedError,
    
    /// <summary>
    /// Insufficient privileges (0x0B)
    /// </summary>
    TagInsufficientPrivilegesError,
    
    /// <summary>
    /// Memory overrun (0x03)
    /// </summary>
    TagMemoryOverrunError,
    
    /// <summary>
    /// Memory locked (0x04)
    /// </summary>
    TagMemoryLockedError,
    
    /// <summary>
    /// Crypto suite error (0x0F)
    /// </summary>
    TagCryptoSuiteError,
    
    /// <summary>
    /// Command not encapsulated (0x10)
    /// </summary>
    TagCommandNotEncapsulatedError,
    
    /// <summary>
    /// Response buffer overflow (0X11)
    /// </summary>
    TagResponseBufferOverflowError,
    
    /// <summary>
    /// Security timeout (0x12)
    /// </summary>
    TagSecurityTimeoutError,
    
    /// <summary>
    /// Insufficient power (0x13)
    /// </summary>
    TagInsufficientPowerError,
    
    /// <summary>
    /// Non-specific error (0x14)
    /// </summary>
    TagNonSpecificError,
    
    /// <summary>
    /// Zero kill password (0x16)
    /// </summary>
    TagZeroKillPasswordError,
    
    /// <summary>
    /// The unknown error has occurred or the information is not available/implemented
    /// </summary>
    Unknown,
}
