/*
 * Maps each HarmonyScope member to the HarmonyScopeInfoAttribute on it and back again from its
 * scope string. Three static fields are built once, in their written order: the scope-to-attribute
 * map from reflection, the case-insensitive string-to-scope map from that map, and the set of
 * scopes allowed in API tokens from both. Moving a field above the one it reads would make it see
 * null during static initialisation. Members with no attribute appear in neither map.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace HarmonyCommon.Models.Tokens;

/// <summary>
/// Immutable copy of an attribute's text, returned by GetInfoObjectsForApiTokens.
/// </summary>
public readonly struct HarmonyScopeInfo
{
    public readonly string ScopeString;
    public readonly string Category;
    public readonly string DisplayName;
    public readonly string Description;

    public HarmonyScopeInfo(string scopeString, string category, string displayName, string description)
    {
        this.ScopeString = scopeString;
        this.Category = category;
        this.DisplayName = displayName;
        this.Description = description;
    }
}

public static class HarmonyScopeExtensions
{
    private static readonly IReadOnlyDictionary<HarmonyScope, HarmonyScopeInfoAttribute> ScopeInfoByScope = BuildByScopeMap();

    private static readonly IReadOnlyDictionary<string, HarmonyScope> ScopeByString = BuildByStringMap(ScopeInfoByScope);

    public static readonly HashSet<HarmonyScope> AllowedApiTokenScopes = GetInfoObjectsForApiTokens()
        .Select(info => info.ScopeString)
        .Select(FromStandardScopeString)
        .ToHashSet();

    public static string AsStandardScopeString(this HarmonyScope scope)
    {
        // Throws KeyNotFoundException for a member that has no attribute.
        return ScopeInfoByScope[scope].ScopeString;
    }

    public static HarmonyScope FromStandardScopeString(string scopeString)
    {
        // Lookup ignores case, so "READ:HOOKJOBS" resolves to the same scope as "read:hookjobs".
        if (ScopeByString.TryGetValue(scopeString, out var scope))
        {
            return scope;
        }

        throw new ArgumentException($"Invalid Harmony scope string: '{scopeString}'.", nameof(scopeString));
    }

    public static bool TryFromStandardScopeString(string scopeString, out HarmonyScope scope)
    {
        try
        {
            scope = FromStandardScopeString(scopeString);
            return true;
        }
        catch
        {
            // A placeholder out value on failure; only the return value tells whether the parse
            // succeeded.
            scope = HarmonyScope.EpcisWrite;
            return false;
        }
    }
    
    public static IEnumerable<HarmonyScopeInfo> GetInfoObjectsForApiTokens()
    {
        // Keeps only scopes flagged IsAllowedInApiTokens; the constructor has already required a
        // description for each of them.
        return
            ScopeInfoByScope
                .Select(kv => (kv.Key, scopeInfo: kv.Value))
                .Where(a => a.scopeInfo.IsAllowedInApiTokens)
                .Select(a => new HarmonyScopeInfo(a.scopeInfo.ScopeString, a.scopeInfo.Category, a.scopeInfo.DisplayName, a.scopeInfo.Description));
    }

    private static IReadOnlyDictionary<HarmonyScope, HarmonyScopeInfoAttribute> BuildByScopeMap()
    {
        // IsLiteral keeps only the enum's named constants. Two attributed names with the same
        // value would make ToDictionary throw, and the type initialiser would fail with it.
        return typeof(HarmonyScope)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => f.IsLiteral)
            .Select(f => new
            {
                Scope = (HarmonyScope)f.GetValue(null)!,
                Attr = f.GetCustomAttribute<HarmonyScopeInfoAttribute>()
            })
            .Where(x => x.Attr is not null)
            .ToDictionary(x => x.Scope, x => x.Attr!);
    }

    private static IReadOnlyDictionary<string, HarmonyScope> BuildByStringMap(IReadOnlyDictionary<HarmonyScope, HarmonyScopeInfoAttribute> byScope)
    {
        // Written after the loop, so these two aliases replace any attribute string equal to them
        // when case is ignored.
        var byString = new Dictionary<string, HarmonyScope>(StringComparer.OrdinalIgnoreCase);

        foreach (var (scope, attr) in byScope)
        {
            byString[attr.ScopeString] = scope;
        }
        byString["read:hookjobs"] = HarmonyScope.HookJobRead;
        byString["write:hookjobs"] = HarmonyScope.HookJobWrite;

        return byString;
    }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class HarmonyScopeInfoAttribute : Attribute
{
    public HarmonyScopeInfoAttribute(
        string category,
        string scopeString,
        bool isAllowedInApiTokens = false,
        string? description = null,
        string? displayName = null)
    {
        // Reflection builds this attribute when BuildByScopeMap reads it, so a missing description
        // surfaces as a failure of the extensions' static initialisation.
        if (isAllowedInApiTokens && string.IsNullOrEmpty(description))
        {
            throw new ArgumentNullException(nameof(description), "Description cannot be null or empty if the scope can be used in API tokens.");
        }
        
        Category = category;
        ScopeString = scopeString;
        IsAllowedInApiTokens = isAllowedInApiTokens;
        DisplayName = displayName ?? BuildDisplayName(scopeString);
        Description = description;
    }

    public string Category { get; }

    public string ScopeString { get; }

    public bool IsAllowedInApiTokens { get; }

    public string DisplayName { get; }

    public string Description { get; }

    private static string BuildDisplayName(string scopeString)
    {
        // "read:hookjobs" gives ["read","hookjobs"] and the display name "read: Hookjobs"; "a:b:c"
        // gives "a: B C". The first part is kept as is, and a string with no second part throws.
        var parts = scopeString.Split(':', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length is 0 or 1)
            throw new ArgumentException("Invalid scope string", nameof(scopeString));

        var type = parts[0];
        var rest = parts.Skip(1).Select(p => System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(p));
        var restJoined = string.Join(" ", rest);
        return $"{type}: {restJoined}";
    }
}
