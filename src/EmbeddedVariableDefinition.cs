/*
 * Defines a variable whose constructor marks it as historized and not persisted, taking only its
 * name, display name and kind.
 */
using Telvalor.Techno.Contracts.Variable;
using Orleans;

namespace Telvalor.Techno.Shared;

[GenerateSerializer]
public class EmbeddedVariableDefinition : VariableDefinition
{
    public EmbeddedVariableDefinition(string name, string displayName, VariableKind kind)
    {
        Name = name;
        DisplayName = displayName;
        Kind = kind;
        IsHistorize = true;
        IsPersistence = false;
    }
}
