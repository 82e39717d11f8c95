/*
 * Evaluates a level's extract or format rules over a parameter dictionary. Each rule's function
 * text is split into a name and arguments, evaluated with string operations or CoreFunctions, then
 * checked by FieldValidator against the rule's constraints. The value is stored so later rules can
 * read it, and the first failing rule ends the run.
 */
using System.Text.RegularExpressions;
using TagDataTranslationV2.Enums;
using TagDataTranslationV2.Models;

namespace TagDataTranslationV2.Tdt;

internal static class RuleApplier
{
    /// <summary>
    /// Runs the rules of one type in seq order, each computing FUNCTION(args) into parameters[newFieldName].
    /// An argument is a parameter name, an integer or a 'quoted literal'.
    /// </summary>
    public static TdtResult<Dictionary<string, string>> Apply(List<Rule> rules, RuleType type, Dictionary<string, string> parameters)
    {
        // OrderBy is stable, so rules sharing a Seq keep their list order.
        foreach (Rule rule in rules.Where(r => r.Type == type).OrderBy(r => r.Seq))
        {
            // A Function not of the form NAME(args) leaves both groups empty; the argument list is
            // then one empty string, which fails below as an undefined field.
            Match call = Regex.Match(rule.Function, @"^\s*(\w+)\((.*)\)\s*$");
            var args = new List<string>();
            foreach (string arg in call.Groups[2].Value.Split(',').Select(a => a.Trim()))
            {
                if (arg.Length > 1 && arg[0] == '\'' && arg[^1] == '\'') args.Add(arg[1..^1]);
                else if (int.TryParse(arg, out _) || parameters.TryGetValue(arg, out _)) args.Add(parameters.GetValueOrDefault(arg, arg));
                else return TdtResult<Dictionary<string, string>>.Failure($"Rule {rule.Function} needs the undefined field {arg}.", TDTTranslationExceptions.TDTUndefinedField);
            }

            string value = call.Groups[1].Value switch
            {
                "SUBSTR" when args.Count == 2 => args[0].Substring(int.Parse(args[1])),
                "SUBSTR" => args[0].Substring(int.Parse(args[1]), int.Parse(args[2])),
                "CONCAT" => string.Concat(args),
                "GS1CHECKSUM" => CoreFunctions.GS1Checksum(args[0]),
                "URNENCODE" => CoreFunctions.UrnEncode(args[0]),
                "URNDECODE" => CoreFunctions.UrnDecode(args[0]),
                "URLENCODE" => CoreFunctions.UrlEncode(args[0]),
                "URLDECODE" => CoreFunctions.UrlDecode(args[0]),
                _ => null
            };
            if (value == null)
            {
                return TdtResult<Dictionary<string, string>>.Failure($"Unknown rule function: {rule.Function}");
            }

            var validation = FieldValidator.ValidateNewFieldValue(value, rule);
            if (validation.IsError)
            {
                return TdtResult<Dictionary<string, string>>.Failure(validation.Error);
            }
            // Writes into the caller's dictionary, which is also the one returned; a later failure
            // leaves the values stored so far in place.
            parameters[rule.NewFieldName] = value;
        }

        return TdtResult<Dictionary<string, string>>.Ok(parameters);
    }
}
