/*
 * Contract for computing a feature from MlData and MlInput; named dependencies default to none.
 */
using HarmonyCommon.Models.Automation;

namespace HarmonyReaderCommon.Interfaces.FeatureInterface;

public interface IFeature
{
    void CalculateFeature(MlData data, MlInput input);

    public IEnumerable<string> Dependencies => [];
}
