// Uses the library as the server's grains do, on an in-process silo with the stand-ins of stubs/.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Telvalor.Techno.Contracts;
using Telvalor.Techno.Contracts.CommandModels;
using Telvalor.Techno.Contracts.Events;
using Telvalor.Techno.Contracts.Exceptions;
using Telvalor.Techno.Contracts.Handler;
using Telvalor.Techno.Contracts.ProjectRegistry;
using Telvalor.Techno.Contracts.Variable;
using Telvalor.Techno.Shared;
using Telvalor.Techno.Shared.Handler;

var builder = Host.CreateApplicationBuilder(args);
// Only errors are logged, so the console shows just the example's own lines.
builder.Logging.SetMinimumLevel(LogLevel.Error);
// One local silo with in-memory grain storage, the PubSubStore storage in which memory streams
// keep their subscriptions, and a memory stream provider named StreamProvider, the name the tests
// also read events from.
builder.UseOrleans(silo => silo.UseLocalhostClustering()
    .AddMemoryGrainStorageAsDefault()
    .AddMemoryGrainStorage("PubSubStore")
    .AddMemoryStreams("StreamProvider"));
// ThresholdHandler is registered as the one IVariableHandler, so the Threshold kind used below has
// a handler; the validators are resolved anew for each grain that asks.
builder.Services.AddTransient<IVariableHandler, ThresholdHandler>()
    .AddTransient<CreateTechnoValidator>()
    .AddTransient<UpdateTechnoValidator>();

using var host = builder.Build();
await host.StartAsync();
var grains = host.Services.GetRequiredService<IGrainFactory>();
static VariableDefinition Var(string name) => new() { Name = name, DisplayName = name };

var boiler = grains.GetGrain<IObjectGrain>("Boiler");
// The grain key Boiler becomes the stored name; the handler sets High to 90, which
// ThresholdHandler accepts because it is positive.
await boiler.Create("Boiler", new CreateTechnoInstanceCommandModel
{
    Variables = [Var("Temp"), Var("Pressure")],
    Handlers = [new HandlerDefinition { HandlerKind = "Threshold", VariableName = "Temp", HandlerParamValues = { ["High"] = "90" } }]
});
// Handlers is null, so the stored Threshold handler stays, while Variables replaces the list; the
// projection then lists Temp, Pressure and Level, and Threshold-Temp.
await boiler.Update(new UpdateTechnoCommandModel
    { DisplayName = "Boiler 1", Variables = [Var("Temp"), Var("Pressure"), Var("Level")], UpdatedBy = "example" });
var projection = await boiler.Get();
Console.WriteLine($"{projection.Name} '{projection.DisplayName}': variables {string.Join(", ", projection.Variables.Select(x => x.Name))}; "
    + $"handlers {string.Join(", ", projection.Handlers.Select(x => $"{x.HandlerKind}-{x.VariableName}"))}");

try
{
    // A dotted name does not match NamingRules.VariableNameRuleRegex, so the update is expected to
    // fail in validation, before ApplyTo changes anything.
    await boiler.Update(new UpdateTechnoCommandModel { Variables = [Var("bad.name")] });
}
catch (Exception e)
{
    Console.WriteLine($"Update refused: {e.Message}");
}

try
{
    // Ghost was never created, so ThrowIfStateIncorrect in Update throws GrainNotCreatedException
    // before validation runs.
    await grains.GetGrain<IObjectGrain>("Ghost").Update(new UpdateTechnoCommandModel());
}
catch (GrainNotCreatedException e)
{
    Console.WriteLine($"Update of Ghost: {e.GetType().Name}");
}

await boiler.Delete();
// The registry is the single grain keyed by Guid.Empty; after Delete has unregistered Boiler it
// should give null.
var details = await grains.GetGrain<IProjectRegistryGrain>(Guid.Empty).GetGrainDetailsByName("Boiler");
Console.WriteLine(details is null ? "Boiler deleted: the registry no longer finds it" : $"Boiler still registered as {details.GrainType}");
await host.StopAsync();

public interface IObjectGrain : ITechnoGrain
{
    Task Create(string displayName, CreateTechnoInstanceCommandModel command);
    Task Update(UpdateTechnoCommandModel command);
    Task<TechnoProjection> Get();
    Task Delete();
}

/// <summary>
/// Event sent to the project stream when an object is created.
/// </summary>
[GenerateSerializer]
public record ObjectCreated(string Name) : ITechnoEvent;

public class ObjectGrain(
    [PersistentState("state")] IPersistentState<TechnoState> state,
    CreateTechnoValidator createValidator,
    UpdateTechnoValidator updateValidator) : Grain, IObjectGrain
{
    /// <summary>
    /// Validation comes first, so a refused command writes nothing; the state is written before the
    /// grain is registered and the event is sent.
    /// </summary>
    public async Task Create(string displayName, CreateTechnoInstanceCommandModel command)
    {
        await createValidator.ThrowIfValidationFailsAsync(command);
        var name = this.GetPrimaryKeyString();
        state.State.Name = name;
        state.State.DisplayName = displayName;
        state.State.ParentTemplate = command.ParentTemplate;
        state.State.Variables = command.Variables;
        state.State.Handlers = command.Handlers;
        state.State.CreatedUtc = state.State.UpdatedUtc = DateTime.UtcNow;
        await state.WriteStateAsync();
        await this.RegisterTechnoGrain(GrainFactory, name, displayName, typeof(IObjectGrain), command.ParentTemplate!);
        await this.EmitEventAsync(new ObjectCreated(name));
    }

    public async Task Update(UpdateTechnoCommandModel command)
    {
        state.ThrowIfStateIncorrect();
        await updateValidator.ThrowIfValidationFailsAsync(command, state.State);
        // ApplyTo stamps UpdatedUtc with this time and ModifiedBy with command.UpdatedBy.
        command.ApplyTo(state.State, DateTime.UtcNow);
        await state.WriteStateAsync();
        await this.UpdateTechnoGrain(GrainFactory, state.State.Name!, state.State.DisplayName!);
    }

    public Task<TechnoProjection> Get() => Task.FromResult(state.State.MapToProjection());

    public async Task Delete()
    {
        // Unregistering before clearing means an exception there leaves the state in place.
        await this.UnregisterTechnoGrain(GrainFactory, this.GetPrimaryKeyString());
        await state.ClearStateAsync();
    }
}

/// <summary>
/// FillDefinition sets properties by reflection, so High must match the parameter name exactly.
/// </summary>
public class ThresholdDefinition
{
    public double High { get; set; }
}

/// <summary>
/// Accepts a positive High limit; processes no values in this example.
/// </summary>
public class ThresholdHandler : AbstractHandler<ThresholdDefinition, object>
{
    public override string HandlerKind => "Threshold";
    /// <summary>
    /// High falls back to 100 when a definition gives no value; the 90 above overrides it.
    /// </summary>
    public override HandlerParam[] HandlerParams { get; } = [DoubleParam("High", "100")];
    public override int HandlerPriority => 0;

    protected override bool ValidateInternal(ThresholdDefinition definition) => definition.High > 0;

    public override IAsyncEnumerable<IVariableHandlerResult> ProcessVariableValue(ProcessingVariableValue value)
        => AsyncEnumerable.Empty<IVariableHandlerResult>();
}
