// Stand-in for the server's hierarchy grain: keeps its nodes in memory. Nothing that the library
// calls sets a node's parent, so GetParent finds none here. Not the server's implementation.
using Telvalor.Techno.Contracts.Hierarchy;

namespace Telvalor.Techno.Stubs;

public class HierarchyGrain : Grain, IHierarchyGrain
{
    private record Node(string DisplayName, string GrainType, HierarchyParent? Parent);

    private readonly Dictionary<string, Node> _nodes = new();

    public Task OnTechnoCreated(string name, string displayName, string grainType)
    {
        _nodes[name] = new Node(displayName, grainType, null);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Template names come here too, and are not nodes: a name it does not hold is ignored.
    /// </summary>
    public Task OnTechnoUpdated(string name, string displayName)
    {
        if (_nodes.TryGetValue(name, out var node))
        {
            _nodes[name] = node with { DisplayName = displayName };
        }

        return Task.CompletedTask;
    }

    public Task OnTechnoDeleted(string name)
    {
        _nodes.Remove(name);
        return Task.CompletedTask;
    }

    public Task<HierarchyParent?> GetParent(string name) => Task.FromResult(_nodes.GetValueOrDefault(name)?.Parent);
}
