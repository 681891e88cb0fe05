using System.Globalization;
using Orleans.Streams;

namespace Telvalor.Techno.Contracts.Handler;

[GenerateSerializer]
public class HandlerDefinition
{
    [Id(0)]
    public string HandlerKind { get; set; } = null!;

    [Id(1)]
    public string VariableName { get; set; } = null!;

    [Id(2)]
    public Dictionary<string, string> HandlerParamValues { get; set; } = new();
}

/// <summary>
/// DefaultValue is the text used when a definition gives no value; it is parsed by Kind.
/// </summary>
public record HandlerParam(string Name, HandlerParamKind Kind, string DefaultValue);

public enum HandlerParamKind
{
    Bool,
    Double,
    TimeSpan,
    Integer,
    String,
    VariableReference
}

public class HandlerInitializeData
{
    public string TechnoObjectName { get; init; } = null!;

    public HandlerDefinition? TemplatedDefinition { get; init; }

    public HandlerDefinition? InstancedDefinition { get; init; }

    public IStreamProvider StreamProvider { get; init; } = null!;

    /// <summary>
    /// Gives the handler's saved JSON state, or null when none was saved.
    /// </summary>
    public Func<string?> GetHandlerState { get; init; } = () => null;
}

public class ProcessingVariableValue
{
}

public static class HandlerHelpers
{
    /// <summary>
    /// Kind and variable name come from the instanced definition, else the templated one; each
    /// instanced parameter value overrides the templated value of the same name. Neither input
    /// changes.
    /// </summary>
    public static HandlerDefinition MergeDefinitions(HandlerDefinition? templated, HandlerDefinition? instanced)
    {
        var values = new Dictionary<string, string>(templated?.HandlerParamValues ?? new());
        foreach (var (name, value) in instanced?.HandlerParamValues ?? new())
        {
            values[name] = value;
        }

        var source = instanced ?? templated!;
        return new HandlerDefinition
        {
            HandlerKind = source.HandlerKind,
            VariableName = source.VariableName,
            HandlerParamValues = values
        };
    }

    /// <summary>
    /// Sets the definition's public property named by each parameter to the given value, else the
    /// parameter's default, parsed by its kind.
    /// </summary>
    public static void FillDefinition(HandlerParam[] handlerParams, Dictionary<string, string> values, object definition)
    {
        foreach (var param in handlerParams)
        {
            var text = values.TryGetValue(param.Name, out var value) ? value : param.DefaultValue;
            object parsed = param.Kind switch
            {
                HandlerParamKind.Bool => bool.Parse(text),
                HandlerParamKind.Double => double.Parse(text, CultureInfo.InvariantCulture),
                HandlerParamKind.TimeSpan => TimeSpan.Parse(text, CultureInfo.InvariantCulture),
                HandlerParamKind.Integer => int.Parse(text, CultureInfo.InvariantCulture),
                _ => text
            };
            definition.GetType().GetProperty(param.Name)!.SetValue(definition, parsed);
        }
    }
}
