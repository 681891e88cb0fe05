/*
 * A test handler built on AbstractHandler: the base fills LimitDefinition by property name from
 * HandlerParams and restores LimitState from JSON. The handler exposes both to the tests, along
 * with the last definition that validation saw.
 */
using Telvalor.Techno.Contracts.Handler;
using Telvalor.Techno.Shared.Handler;

namespace Telvalor.Techno.Shared.Tests;

public class LimitDefinition
{
    public double High { get; set; }
    public bool Enabled { get; set; }
}

public class LimitState
{
    public int Count { get; set; }
}

/// <summary>
/// A handler as a caller writes it: rejects a negative limit, and counts the values it sees.
/// </summary>
public class LimitHandler : AbstractHandler<LimitDefinition, LimitState>
{
    public LimitDefinition? Validated { get; private set; }
    public LimitDefinition Definition => _definition;
    public LimitState State => _state;

    public override string HandlerKind => "Limit";
    /// <summary>
    /// Enabled gives no default here; the tests find it true.
    /// </summary>
    public override HandlerParam[] HandlerParams { get; } = [DoubleParam("High", "100"), BoolParam("Enabled")];
    public override int HandlerPriority => 0;

    protected override bool ValidateInternal(LimitDefinition definition)
    {
        Validated = definition;
        return definition.High >= 0;
    }

    public override async IAsyncEnumerable<IVariableHandlerResult> ProcessVariableValue(ProcessingVariableValue value)
    {
        // Each value counts once and yields the base's StateChangedResult, which saves the new
        // state.
        _state.Count++;
        yield return await Task.FromResult(StateChangedResult);
    }
}
