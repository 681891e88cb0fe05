/*
 * Describes one variable of a techno object for commands, stored state and projections: its name,
 * display name and kind, and the IsHistorize and IsPersistence flags.
 */
namespace Telvalor.Techno.Contracts.Variable;

[GenerateSerializer]
public class VariableDefinition
{
    [Id(0)]
    public string Name { get; set; } = null!;

    [Id(1)]
    public string DisplayName { get; set; } = null!;

    [Id(2)]
    public VariableKind Kind { get; set; }

    [Id(3)]
    public bool IsHistorize { get; set; }

    [Id(4)]
    public bool IsPersistence { get; set; }
}

public enum VariableKind
{
}

[GenerateSerializer]
public class ManualVariableValue
{
}

[GenerateSerializer]
public class VariableState
{
}
