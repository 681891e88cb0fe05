/*
 * Runs the shared helpers against a one-silo test cluster and against NSubstitute fakes. The
 * fixture starts the cluster once for the whole class. Tests reach grains through its client,
 * check registration through the project registry at Guid.Empty, and read events from memory
 * streams named StreamProvider, which both silo and client configure. Each test uses its own grain
 * names, since the cluster and its state are shared.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NSubstitute;
using Orleans.Streams;
using Orleans.TestingHost;
using Telvalor.Techno.Contracts.CommandModels;
using Telvalor.Techno.Contracts.Derivation;
using Telvalor.Techno.Contracts.Events;
using Telvalor.Techno.Contracts.Exceptions;
using Telvalor.Techno.Contracts.Hierarchy;
using Telvalor.Techno.Contracts.ProjectRegistry;
using Telvalor.Techno.Contracts.Scope;
using static Telvalor.Techno.Shared.Tests.HandlerTests;
using static Telvalor.Techno.Shared.Tests.ValidatorTests;

namespace Telvalor.Techno.Shared.Tests;

public class ClusterFixture : IDisposable
{
    public TestCluster Cluster { get; }

    public ClusterFixture()
    {
        // A single silo, so every grain activates in the same process.
        var builder = new TestClusterBuilder(1);
        builder.AddSiloBuilderConfigurator<SiloConfigurator>();
        builder.AddClientBuilderConfigurator<ClientConfigurator>();
        Cluster = builder.Build();
        Cluster.Deploy();
    }

    public void Dispose() => Cluster.StopAllSilos();

    private class SiloConfigurator : ISiloConfigurator
    {
        /// <summary>
        /// PubSubStore holds the memory streams' subscriptions; grains without named storage use
        /// the default memory storage.
        /// </summary>
        public void Configure(ISiloBuilder silo) => silo.AddMemoryStreams("StreamProvider")
            .AddMemoryGrainStorage("PubSubStore").AddMemoryGrainStorageAsDefault();
    }

    private class ClientConfigurator : IClientBuilderConfigurator
    {
        /// <summary>
        /// The client needs the same provider to subscribe to streams and publish on them.
        /// </summary>
        public void Configure(IConfiguration configuration, IClientBuilder client) => client.AddMemoryStreams("StreamProvider");
    }
}

public class ClusterTests(ClusterFixture fixture) : IClassFixture<ClusterFixture>
{
    private readonly IClusterClient _client = fixture.Cluster.Client;

    private Task<GrainDetails?> Registered(string name)
        => _client.GetGrain<IProjectRegistryGrain>(Guid.Empty).GetGrainDetailsByName(name);

    [Fact]
    public async Task TechnoGrain_RegistersUpdatesAndUnregisters()
    {
        var grain = _client.GetGrain<ITestTechnoGrain>("Boiler");
        await Assert.ThrowsAsync<GrainNotCreatedException>(() => grain.Update("Never created"));

        await grain.Create();
        // The registry records the grain class's full name as its type.
        Assert.Equal(typeof(TestTechnoGrain).FullName, (await Registered("Boiler"))!.GrainType);
        await grain.Update("Boiler 2");
        await grain.Delete();
        Assert.Null(await Registered("Boiler"));
    }

    [Fact]
    public async Task TemplateGrain_RegistersUpdatesAndUnregisters()
    {
        var grain = _client.GetGrain<ITestTemplateGrain>("Motor");

        await grain.Create();
        Assert.Equal(typeof(TestTemplateGrain).FullName, (await Registered("Motor"))!.GrainType);
        await grain.Update("Motor 2");
        await grain.Delete();
        Assert.Null(await Registered("Motor"));
    }

    [Fact]
    public async Task CreateValidator_ChecksTheParentTemplate()
    {
        // The validator is built by hand with the cluster client and a LimitHandler, and the
        // parent template Pump must exist as a template grain first.
        await _client.GetGrain<ITestTemplateGrain>("Pump").Create();
        var validator = new CreateTechnoValidator(_client, [new LimitHandler()]);
        Task Check(string parent, string variable, string handlerVariable) => validator.ThrowIfValidationFailsAsync(
            new CreateTechnoInstanceCommandModel
            {
                ParentTemplate = parent, TemplatedVariables = [Var("t")], Variables = [Var(variable)], Handlers = [Limit(handlerVariable)]
            });

        // Passes: the instance variable a is new, and the handler's variable t comes from
        // TemplatedVariables.
        await Check("Pump", "a", "t");
        Assert.Equal("Parent template not found", await Error(Check("Nope", "a", "a")));
        // An instance variable named like a templated one is refused.
        Assert.Equal("Ambiguous variable name in instance", await Error(Check("Pump", "t", "t")));
        Assert.Equal("No variable for a handler", await Error(Check("Pump", "a", "x")));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task UnregisterTechnoGrain_LeavesTheParentScopeAndDeletesEvenWhenThatFails(bool removeFails)
    {
        // NSubstitute gives the same fake grain for the same GetGrain arguments, so these setups
        // and the Received checks below reach the grains that UnregisterTechnoGrain calls.
        var factory = Substitute.For<IGrainFactory>();
        factory.GetGrain<IHierarchyGrain>(Guid.Empty).GetParent("Boiler").Returns(new HierarchyParent("Site", "ScopeGrain"));
        // The scope grain is fetched by the parent's name, with its type as the key prefix.
        var scope = factory.GetGrain<IScopeGrain>("Site", "ScopeGrain");
        // ReturnsForAnyArgs makes RemoveMember fail whatever names it is given.
        if (removeFails) scope.RemoveMember(default!).ReturnsForAnyArgs(Task.FromException(new InvalidOperationException()));

        await new TestTechnoGrain(Substitute.For<IPersistentState<TechnoState>>()).UnregisterTechnoGrain(factory, "Boiler");

        // Removal from the scope is still tried, and the hierarchy and derivation checks show that
        // its failure does not stop the deletion.
        await scope.Received().RemoveMember(Arg.Is<string[]>(x => x.SequenceEqual(new[] { "Boiler" })));
        await factory.GetGrain<IHierarchyGrain>(Guid.Empty).Received().OnTechnoDeleted("Boiler");
        await factory.GetGrain<IDerivationGrain>(Guid.Empty).Received().OnTechnoObjectDeleted("Boiler");
    }

    [Fact]
    public async Task EmitEventAsync_ReachesTheProjectStream()
    {
        // The collector subscribes before the grain emits, because a memory stream does not replay
        // earlier events.
        var collector = new Collector();
        await _client.GetStreamProvider("StreamProvider").GetStream<ITechnoEvent>("ProjectRepositoryStream", Guid.Empty)
            .SubscribeAsync(collector);

        await _client.GetGrain<ITestTechnoGrain>("Emitter").Emit("hello");

        // Delivery is asynchronous, so the test waits for one item.
        await collector.WaitFor(1);
        Assert.Equal(new TestEvent("hello"), collector.Items[0]);
    }

    [Fact]
    public async Task GetStreamAndSingleSubscribe_KeepsOneSubscription()
    {
        var provider = _client.GetStreamProvider("StreamProvider");
        var collector = new Collector();
        var id = Guid.NewGuid();

        await provider.GetStreamAndSingleSubscribe<ITechnoEvent>(id, "Test", collector);
        // Subscribing the same observer twice leaves one handle, so the event arrives once.
        var stream = await provider.GetStreamAndSingleSubscribe<ITechnoEvent>(id, "Test", collector);
        Assert.Single(await stream.GetAllSubscriptionHandles());
        await stream.OnNextAsync(new TestEvent("once"));
        await collector.WaitFor(1);

        await provider.UnSubscribeFromAll<ITechnoEvent>(id, "Test");
        Assert.Empty(await stream.GetAllSubscriptionHandles());
    }

    [Fact]
    public async Task OnNextBatchAsync_SplitsByMaxBatchSize()
    {
        var producer = Substitute.For<IAsyncBatchProducer<int>>();
        var items = Enumerable.Range(0, 200).ToList();
        IEnumerable<int>[] Batches() => producer.ReceivedCalls().Select(x => (IEnumerable<int>)x.GetArguments()[0]!).ToArray();

        // 200 items with 1000 as the second argument are expected in three batches of 84, 84 and
        // 32, in order and with none lost.
        await producer.OnNextBatchAsync(items, 1000);
        Assert.Equal([84, 84, 32], Batches().Select(x => x.Count()));
        Assert.Equal(items, Batches().SelectMany(x => x));

        producer.ClearReceivedCalls();
        // An empty input still makes one call, with an empty batch.
        await producer.OnNextBatchAsync(Array.Empty<int>(), 1000);
        Assert.Empty(Assert.Single(Batches()));
        // A second argument above maxBatchSize is refused with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => producer.OnNextBatchAsync(items, 1001, maxBatchSize: 1000));
    }

    [Fact]
    public async Task AddSingletonGrain_ResolvesTheGrainKeyedByEmptyGuid()
    {
        var services = new ServiceCollection().AddSingleton<IGrainFactory>(_client);
        // AddSingletonGrain registers a service that resolves to the grain keyed by Guid.Empty
        // through the registered IGrainFactory.
        services.AddSingletonGrain<IProjectRegistryGrain>();

        var registry = services.BuildServiceProvider().GetRequiredService<IProjectRegistryGrain>();

        Assert.Equal(Guid.Empty, registry.GetPrimaryKey());
        Assert.Null(await registry.GetGrainDetailsByName("Nobody"));
    }
}
