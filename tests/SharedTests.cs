/*
 * Tests the shared state and helper code without a cluster: how an update command applies to
 * TechnoState, mapping to a projection, unit scaling and clamping, and SipHash keys. It also
 * covers how alarm and state results change TechnoOperativeState, and round trips of the states
 * through the Orleans serializer and of a hierarchy document through BSON.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Orleans.Serialization;
using Telvalor.Techno.Contracts;
using Telvalor.Techno.Contracts.CommandModels;
using Telvalor.Techno.Contracts.Exchange;
using Telvalor.Techno.Contracts.Handler;
using Telvalor.Techno.Shared.Handler;
using static Telvalor.Techno.Shared.Tests.ValidatorTests;

namespace Telvalor.Techno.Shared.Tests;

public class SharedTests
{
    [Fact]
    public void ApplyTo_KeepsNullListsClearsEmptyOnesAndOverwritesTheRest()
    {
        var state = new TechnoState { DisplayName = "Old", Description = "Old", Variables = [Var("a")], Handlers = [new()] };
        state.Attributes["k"] = "v";
        var at = new DateTime(2026, 1, 2, 0, 0, 0, DateTimeKind.Utc);

        // Only Handlers and UpdatedBy are set: DisplayName and Description become null, the null
        // Variables and Attributes keep their values, and the empty Handlers list clears the
        // handlers.
        new UpdateTechnoCommandModel { Handlers = [], UpdatedBy = "bob" }.ApplyTo(state, at);

        Assert.Null(state.DisplayName);
        Assert.Null(state.Description);
        Assert.Equal("a", Assert.Single(state.Variables).Name);
        Assert.Empty(state.Handlers);
        Assert.Equal("v", state.Attributes["k"]);
        Assert.Equal(at, state.UpdatedUtc);
        Assert.Equal("bob", state.ModifiedBy);
    }

    [Fact]
    public void MapToProjection_CarriesEmbeddedVariables()
    {
        var state = new TechnoState { Name = "Boiler", Variables = [Var("a")] };
        // An embedded variable given by name, display name and the default kind.
        state.EmbeddedVariables.Add(new EmbeddedVariableDefinition("Quality", "Quality", default));

        var projection = state.MapToProjection();

        Assert.Equal("Boiler", projection.Name);
        Assert.Equal("Quality", Assert.Single(projection.EmbeddedVariables).Name);
        // The projection marks embedded variables as historized.
        Assert.True(projection.EmbeddedVariables[0].IsHistorize);
        // The projection holds the state's own list, not a copy.
        Assert.Same(state.Variables, projection.Variables);
    }

    /// <summary>
    /// Raw 4 to 20 maps to 0 to 100: linear 12 gives (12-4)/16*100 = 50; sqrt takes the root of
    /// that fraction, so 20 gives 100 and 8 gives sqrt(0.25)*100 = 50; raw leaves 12 as it is.
    /// </summary>
    [Theory]
    [InlineData("linear", 12, 50)]
    [InlineData("sqrt", 20, 100)]
    [InlineData("sqrt", 8, 50)]
    [InlineData("raw", 12, 12)]
    public void Scale_MapsByMode(string mode, double value, double expected)
        => Assert.Equal(expected, EngineeringUnits.Scale(value, mode, 4, 20, 0, 100), 9);

    /// <summary>
    /// Values inside 0 to 10, ends included, pass through; a value below goes to -1, one above to
    /// 11, and NaN comes back as NaN.
    /// </summary>
    [Fact]
    public void Clamp_IsInclusiveAndLeavesNaN()
    {
        Assert.Equal(0, EngineeringUnits.Clamp(0, 0, 10, -1, 11));
        Assert.Equal(10, EngineeringUnits.Clamp(10, 0, 10, -1, 11));
        Assert.Equal(-1, EngineeringUnits.Clamp(-0.1, 0, 10, -1, 11));
        Assert.Equal(11, EngineeringUnits.Clamp(10.1, 0, 10, -1, 11));
        Assert.True(double.IsNaN(EngineeringUnits.Clamp(double.NaN, 0, 10, -1, 11)));
    }

    [Fact]
    public void SipHash_IsStableAndJoinsPartsWithDots()
    {
        // A fixed value, so any change to the hash fails here.
        Assert.Equal(589114249077052678UL, SipHash.Hash("Boiler.Temp"));
        // Hashing parts equals hashing them joined with dots.
        Assert.Equal(SipHash.Hash("Boiler.Temp"), SipHash.Hash("Boiler", "Temp"));
        Assert.Equal(SipHash.Hash("Boiler.Temp.Unit"), SipHash.Hash("Boiler", "Temp", "Unit"));
        // A long non-ASCII name is checked the same way, and one more letter must change the hash.
        var longName = new string('я', 200);
        Assert.Equal(SipHash.Hash(longName + ".x"), SipHash.Hash(longName, "x"));
        Assert.NotEqual(SipHash.Hash(longName), SipHash.Hash(longName + "я"));
    }

    [Fact]
    public void AlarmResult_AppearsChangesAndDisappears()
    {
        var state = new TechnoOperativeState();
        var id = Guid.NewGuid();
        // AlarmKind defaults to AppearOrChange, so the first result adds the alarm and the second,
        // with the same id, replaces it.
        new AlarmResult(new AlarmMessage { AlarmId = id }).Apply(state);
        var changed = new AlarmMessage { AlarmId = id };
        new AlarmResult(changed).Apply(state);
        Assert.Same(changed, Assert.Single(state.ActiveAlarms).Value);

        // Disappear removes the alarm by id; a kind outside the enum throws.
        new AlarmResult(new AlarmMessage { AlarmId = id, AlarmKind = AlarmMessage.Kind.Disappear }).Apply(state);
        Assert.Empty(state.ActiveAlarms);
        Assert.Throws<ArgumentOutOfRangeException>(() =>
            new AlarmResult(new AlarmMessage { AlarmKind = (AlarmMessage.Kind)7 }).Apply(state));
    }

    [Fact]
    public void StateResult_StoresUnderKindAndVariable()
    {
        var state = new TechnoOperativeState();
        // The key joins handler kind and variable name with a dash.
        new StateResult("Limit", "Temp", "{}", false).Apply(state);
        Assert.Equal("{}", state.HandlerStates["Limit-Temp"]);
    }

    [Fact]
    public void States_RoundTripThroughOrleansSerializer()
    {
        var serializer = new ServiceCollection().AddSerializer().BuildServiceProvider().GetRequiredService<Serializer>();
        var state = new TechnoState { Name = "Boiler", Variables = [Var("a")], Attributes = { ["k"] = "v" } };
        state.EmbeddedVariables.Add(new EmbeddedVariableDefinition("Quality", "Quality", default));
        state.Handlers.Add(new HandlerDefinition { HandlerKind = "Limit", VariableName = "a", HandlerParamValues = { ["High"] = "1" } });
        var operative = new TechnoOperativeState();
        operative.VariableValues["a"] = new OperativeVariableState { Name = "a", Value = new Variant(), Quality = 192 };
        operative.HandlerStates["Limit-a"] = "{}";
        var alarm = new AlarmMessage { AlarmId = Guid.NewGuid() };
        operative.ActiveAlarms[alarm.AlarmId] = alarm;

        AssertRoundTrip(serializer, state);
        AssertRoundTrip(serializer, operative);
        // The embedded variable keeps its derived type through the round trip.
        Assert.IsType<EmbeddedVariableDefinition>(
            serializer.Deserialize<TechnoState>(serializer.SerializeToArray(state)).EmbeddedVariables[0]);
    }

    /// <summary>
    /// Compares the JSON text of the value and of its deserialized copy, so contents are compared
    /// rather than references.
    /// </summary>
    private static void AssertRoundTrip<T>(Serializer serializer, T value)
        => Assert.Equal(JsonSerializer.Serialize(value),
            JsonSerializer.Serialize(serializer.Deserialize<T>(serializer.SerializeToArray(value))));

    [Fact]
    public void HierarchyDetailsDocument_RoundTripsThroughBsonWithNameAsId()
    {
        var document = new HierarchyDetailsDocument
            { Name = "Boiler", Type = "T", DisplayName = "B", ParentName = "Site", Ancestors = ["Site"] };

        var bson = document.ToBsonDocument();
        var back = BsonSerializer.Deserialize<HierarchyDetailsDocument>(bson);

        // Name is stored as the BSON _id.
        Assert.Equal("Boiler", bson["_id"].AsString);
        Assert.Equal(JsonSerializer.Serialize(document), JsonSerializer.Serialize(back));
    }
}
