/*
 * Flag levels; Workspace is 0, so HasFlag(Workspace) is always true.
 */
using System;

namespace HarmonyCommon.Models.SettingAttributes;

[Flags]
public enum SettingsLevel
{
    Workspace = 0,
    Application = 1,
    ReadPoint = 1 << 1,
}
