using Telvalor.Techno.Contracts;

namespace Telvalor.Techno.Shared;

/// <summary>
/// Live value of one variable with its source time, processing time and quality code.
/// </summary>
public class OperativeVariableState
{
    public string Name { get; set; }
    public Variant Value { get; set; }
    public DateTime OriginalUtc { get; set; }
    public DateTime ProcessedUtc { get; set; }
    public long Quality { get; set; }
}
