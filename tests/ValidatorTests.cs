/*
 * Tests the update and create command validators with a single LimitHandler, and also tests the
 * variable-name validator. A failed validation throws an exception whose message joins the text of
 * every broken rule with semicolons, in a fixed order. Error awaits the validation and returns
 * that message. Var builds definitions whose display name equals their name. Limit comes from
 * HandlerTests.
 */
using Telvalor.Techno.Contracts.CommandModels;
using Telvalor.Techno.Contracts.Handler;
using Telvalor.Techno.Contracts.Variable;
using static Telvalor.Techno.Shared.Tests.HandlerTests;

namespace Telvalor.Techno.Shared.Tests;

public class ValidatorTests
{
    private static readonly IVariableHandler[] Handlers = [new LimitHandler()];
    /// <summary>
    /// No registered handler serves the kind "Other", and the tests expect it to trigger both the
    /// unknown-kind message and the bad-definition message.
    /// </summary>
    private static readonly HandlerDefinition Unknown = new() { HandlerKind = "Other", VariableName = "a" };

    public static VariableDefinition Var(string name) => new() { Name = name, DisplayName = name };

    /// <summary>
    /// xUnit's ThrowsAsync&lt;Exception&gt; matches only the exact type Exception, not a subclass.
    /// </summary>
    public static async Task<string> Error(Task validation) => (await Assert.ThrowsAsync<Exception>(() => validation)).Message;

    [Fact]
    public async Task UpdateValidator_ReportsEachRule()
    {
        var validator = new UpdateTechnoValidator(null!, Handlers);
        // The parent template already owns the variable t and a limit on a, and the cases below
        // are judged against these.
        var state = new TechnoState { TemplatedVariables = [Var("t")], TemplatedHandlers = [Limit("a", ("High", "-1"))] };
        Task Check(UpdateTechnoCommandModel command) => validator.ThrowIfValidationFailsAsync(command, state);

        await Check(new UpdateTechnoCommandModel { Variables = [Var("a")], Handlers = [Limit("a", ("High", "1"))] });
        await Check(new UpdateTechnoCommandModel());
        Assert.Equal("Duplication of handlers", await Error(Check(new() { Handlers = [Limit("b"), Limit("b")] })));
        Assert.Equal("Unknown handler kind;Bad handler definition", await Error(Check(new() { Handlers = [Unknown] })));
        // In this update case a limit with no settings is rejected. The same handler passes in the
        // create test, where there is no template.
        Assert.Equal("Bad handler definition", await Error(Check(new() { Handlers = [Limit("a")] })));
        Assert.Equal("The name a.b doesn't match naming rules .", await Error(Check(new() { Variables = [Var("a.b")] })));
        Assert.Equal("Duplication of variable names", await Error(Check(new() { Variables = [Var("a"), Var("a")] })));
        // A command variable that reuses the template's variable name t is reported as ambiguous.
        Assert.Equal("Ambiguous variable name in instance", await Error(Check(new() { Variables = [Var("t")] })));
    }

    [Fact]
    public async Task CreateValidator_WithoutParentTemplateJoinsAllFailures()
    {
        var validator = new CreateTechnoValidator(null!, Handlers);

        await validator.ThrowIfValidationFailsAsync(new CreateTechnoInstanceCommandModel { Variables = [Var("a")], Handlers = [Limit("a")] });
        var message = await Error(validator.ThrowIfValidationFailsAsync(new CreateTechnoInstanceCommandModel
        {
            Variables = [Var("a"), Var("a"), Var("1a")],
            Handlers = [Limit("a"), Limit("a"), Unknown, Limit("b", ("High", "-1"))]
        }));

        // Five rule messages appear, each only once, in a fixed order: duplicate handlers, unknown
        // kind, bad definition, naming, and duplicate variables. There is no ambiguity part
        // because no template state is given.
        Assert.Equal("Duplication of handlers;Unknown handler kind;Bad handler definition;"
            + "The name 1a doesn't match naming rules .;Duplication of variable names", message);
    }

    [Fact]
    public void VariableNameValidator_FollowsNamingRules()
    {
        var validator = new VariableNameValidator();
        // A leading underscore and later digits are accepted, while a leading digit, a dot or a
        // hyphen makes the name invalid.
        Assert.True(validator.Validate(Var("_a1")).IsValid);
        Assert.False(validator.Validate(Var("1a")).IsValid);
        Assert.False(validator.Validate(Var("a.b")).IsValid);
        Assert.False(validator.Validate(Var("a-b")).IsValid);
    }
}
