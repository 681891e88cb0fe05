using System.Text.RegularExpressions;
using Telvalor.Techno.Contracts.Handler;
using Telvalor.Techno.Contracts.Variable;

namespace Telvalor.Techno.Contracts;

/// <summary>
/// The value of a variable.
/// </summary>
[GenerateSerializer]
public class Variant
{
}

public static class NamingRules
{
    /// <summary>
    /// A letter or underscore, then letters, digits or underscores; no dot, since keys join object
    /// and variable names with one.
    /// </summary>
    public static readonly Regex VariableNameRuleRegex = new("^[A-Za-z_][A-Za-z0-9_]*$", RegexOptions.Compiled);
}

[GenerateSerializer]
public record TechnoProjection(
    string? Name,
    string? DisplayName,
    string? Description,
    DateTime CreatedUtc,
    DateTime UpdatedUtc,
    string? ParentTemplate,
    string CreatedBy,
    string ModifiedBy,
    Dictionary<string, string> Attributes,
    List<VariableDefinition> EmbeddedVariables,
    List<VariableDefinition> TemplatedVariables,
    List<VariableDefinition> Variables,
    List<HandlerDefinition> TemplatedHandlers,
    List<HandlerDefinition> Handlers);

public interface ITechnoGrain : IGrainWithStringKey
{
}
