/*
 * An empty interface: it declares no members, so implementing it adds no behaviour.
 */
namespace HarmonyReaderCommon.Interfaces;

public interface IAutomationConveyorInterface
{
}
