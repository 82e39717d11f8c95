namespace HarmonyCommon.Models.ReadPoints.Actions;

/// <summary>
/// Type of the RFID access operation
/// </summary>
public enum RfidAccessOperationType
{
    /// <summary>
    /// The operation is a read
    /// </summary>
    Read,

    /// <summary>
    /// The operation is a write
    /// </summary>
    Write,
    
    /// <summary>
    /// The operation is a kill
    /// </summary>
    Kill,
    
    /// <summary>
    /// The operation is a secure communication session authentication command
    /// </summary>
    Authenticate,
}
