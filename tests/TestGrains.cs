/*
 * Defines test grains that pass their string primary key to the library's register, update and
 * unregister extensions, plus an event record and a stream observer for assertions. The object
 * grain persists its name and then registers. Its Update checks the persisted state before calling
 * the library. The template grain keeps no state of its own. Collector records each event it
 * receives so that tests can wait for, and then assert, an exact count.
 */
using Orleans.Streams;
using Telvalor.Techno.Contracts;
using Telvalor.Techno.Contracts.Events;
using Telvalor.Techno.Contracts.Template;

namespace Telvalor.Techno.Shared.Tests;

[GenerateSerializer]
public record TestEvent(string Text) : ITechnoEvent;

public interface ITestTechnoGrain : ITechnoGrain
{
    Task Create();
    Task Update(string displayName);
    Task Delete();
    Task Emit(string text);
}

/// <summary>
/// An object grain as the server writes one, calling the library on its own state and name.
/// </summary>
public class TestTechnoGrain([PersistentState("state")] IPersistentState<TechnoState> state) : Grain, ITestTechnoGrain
{
    public async Task Create()
    {
        // The key is saved into state and written to storage before registration, so the stored
        // name already matches the key when registration runs.
        state.State.Name = this.GetPrimaryKeyString();
        await state.WriteStateAsync();
        await this.RegisterTechnoGrain(GrainFactory, state.State.Name, "Object", typeof(ITestTechnoGrain), "");
    }

    public Task Update(string displayName)
    {
        state.ThrowIfStateIncorrect();
        return this.UpdateTechnoGrain(GrainFactory, this.GetPrimaryKeyString(), displayName);
    }

    public Task Delete() => this.UnregisterTechnoGrain(GrainFactory, this.GetPrimaryKeyString());

    public Task Emit(string text) => this.EmitEventAsync(new TestEvent(text));
}

public interface ITestTemplateGrain : ITemplateGrain
{
    Task Create();
    Task Update(string displayName);
    Task Delete();
}

public class TestTemplateGrain : Grain, ITestTemplateGrain
{
    public Task Create()
        => this.RegisterTemplateGrain(GrainFactory, this.GetPrimaryKeyString(), "Template", "Kind", typeof(ITestTemplateGrain));

    public Task Update(string displayName) => this.UpdateTemplateGrain(GrainFactory, this.GetPrimaryKeyString(), displayName);

    public Task Delete() => this.UnregisterTemplateGrain(GrainFactory, this.GetPrimaryKeyString());
}

public class Collector : IAsyncObserver<ITechnoEvent>
{
    public List<ITechnoEvent> Items { get; } = new();

    public Task OnNextAsync(ITechnoEvent item, StreamSequenceToken? token = null)
    {
        // The list itself is the lock object, so any other code that writes to Items must lock the
        // same instance.
        lock (Items) Items.Add(item);
        return Task.CompletedTask;
    }

    public Task OnCompletedAsync() => Task.CompletedTask;

    public Task OnErrorAsync(Exception ex) => Task.CompletedTask;

    public async Task WaitFor(int count)
    {
        // This polls every 50 ms for at most 100 rounds, which is about five seconds, and stops
        // early once the count is reached. The extra 200 ms wait lets any surplus events arrive,
        // so the exact-count assertion also fails when too many events come in.
        for (var i = 0; i < 100 && Items.Count < count; i++) await Task.Delay(50);
        await Task.Delay(200);
        Assert.Equal(count, Items.Count);
    }
}
