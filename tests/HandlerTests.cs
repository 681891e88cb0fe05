/*
 * Checks AbstractHandler through LimitHandler. Validate merges a templated and an instanced
 * definition and takes each parameter from the instance, else from the template, else from its
 * default, parsing it by kind. InitializeAsync does the same and also restores saved JSON state. A
 * processed value comes back as a result that stores the state under the handler kind and the
 * variable name.
 */
using Telvalor.Techno.Contracts.Handler;

namespace Telvalor.Techno.Shared.Tests;

public class HandlerTests
{
    /// <summary>
    /// Duplicate keys in values would make ToDictionary throw.
    /// </summary>
    public static HandlerDefinition Limit(string variable, params (string, string)[] values) => new()
    {
        HandlerKind = "Limit",
        VariableName = variable,
        HandlerParamValues = values.ToDictionary(x => x.Item1, x => x.Item2)
    };

    [Fact]
    public void Validate_TakesInstanceOverTemplateThenDefaults()
    {
        var handler = new LimitHandler();
        var templated = Limit("Temp", ("High", "5"), ("Enabled", "false"));

        // High 7.5 comes from the instance and Enabled false from the template.
        Assert.True(handler.Validate(templated, Limit("Temp", ("High", "7.5"))));
        Assert.Equal(7.5, handler.Validated!.High);
        Assert.False(handler.Validated.Enabled);

        // With no template, High takes its default of 100 and Enabled its default, true; the
        // earlier template is left unchanged.
        Assert.True(handler.Validate(null!, Limit("Temp")));
        Assert.Equal(100, handler.Validated.High);
        Assert.True(handler.Validated.Enabled);
        Assert.Equal("5", templated.HandlerParamValues["High"]);

        Assert.False(handler.Validate(templated, Limit("Temp", ("High", "-1"))));
        // An unparsable number throws from double.Parse rather than failing validation.
        Assert.Throws<FormatException>(() => handler.Validate(null!, Limit("Temp", ("High", "x"))));
    }

    [Fact]
    public async Task InitializeAsync_RestoresStateAndFillsDefinition()
    {
        var handler = new LimitHandler();
        await handler.InitializeAsync(new HandlerInitializeData
        {
            TemplatedDefinition = Limit("Temp", ("High", "5")),
            InstancedDefinition = Limit("Temp", ("Enabled", "false")),
            GetHandlerState = () => "{\"Count\":3}"
        });

        Assert.Equal("Temp", handler.VariableName);
        Assert.Equal(5, handler.Definition.High);
        Assert.False(handler.Definition.Enabled);
        Assert.Equal(3, handler.State.Count);

        var state = new TechnoOperativeState();
        await foreach (var result in handler.ProcessVariableValue(new ProcessingVariableValue()))
        {
            result.Apply(state);
        }
        // One processed value raised Count from 3 to 4, saved as JSON under Limit-Temp.
        Assert.Equal("{\"Count\":4}", state.HandlerStates["Limit-Temp"]);
    }

    [Theory]
    [InlineData(null)]
    [InlineData(" ")]
    public async Task InitializeAsync_KeepsNewStateWithoutSavedJson(string? json)
    {
        var handler = new LimitHandler();
        await handler.InitializeAsync(new HandlerInitializeData { InstancedDefinition = Limit("Temp"), GetHandlerState = () => json });
        Assert.Equal(0, handler.State.Count);
    }
}
