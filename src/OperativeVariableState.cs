/*
 * Orleans-serializable snapshot of one variable: its value, two timestamps and a quality code.
 */
using Telvalor.Techno.Contracts;

namespace Telvalor.Techno.Shared;

[GenerateSerializer]
public class OperativeVariableState
{
    /// <summary>
    /// The Id numbers set the serialized field identities, so they must stay stable when members
    /// change.
    /// </summary>
    [Id(0)]
    public string Name { get; set; }
    [Id(1)]
    public Variant Value { get; set; }
    [Id(2)]
    public DateTime OriginalUtc { get; set; }
    [Id(3)]
    public DateTime ProcessedUtc { get; set; }
    [Id(4)]
    public long Quality { get; set; }
}
