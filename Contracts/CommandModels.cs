/*
 * Carries the create and update commands for a techno object across grain calls, each field at a
 * fixed serializer Id. A create command gives instance lists beside templated ones and an optional
 * parent template. The create validator refuses an instance variable that reuses a templated name,
 * and a handler whose variable is in neither list. On update, UpdatedBy becomes the state's
 * ModifiedBy.
 */
using Telvalor.Techno.Contracts.Handler;
using Telvalor.Techno.Contracts.Variable;

namespace Telvalor.Techno.Contracts.CommandModels;

[GenerateSerializer]
public class CreateTechnoInstanceCommandModel
{
    [Id(0)]
    public string? ParentTemplate { get; set; }

    [Id(1)]
    public List<VariableDefinition> Variables { get; set; } = new();

    [Id(2)]
    public List<VariableDefinition> TemplatedVariables { get; set; } = new();

    [Id(3)]
    public List<HandlerDefinition> Handlers { get; set; } = new();

    [Id(4)]
    public List<HandlerDefinition> TemplatedHandlers { get; set; } = new();
}

/// <summary>
/// A null Variables, Handlers or Attributes leaves the stored value unchanged.
/// </summary>
[GenerateSerializer]
public class UpdateTechnoCommandModel
{
    [Id(0)]
    public string? DisplayName { get; set; }

    [Id(1)]
    public string? Description { get; set; }

    [Id(2)]
    public List<VariableDefinition>? Variables { get; set; }

    [Id(3)]
    public List<HandlerDefinition>? Handlers { get; set; }

    [Id(4)]
    public Dictionary<string, string>? Attributes { get; set; }

    [Id(5)]
    public string UpdatedBy { get; set; } = string.Empty;
}
