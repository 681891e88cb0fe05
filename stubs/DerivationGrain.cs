// Stand-in for the server's derivation grain: keeps templates and the objects derived from them in
// memory. Not the server's implementation.
using Telvalor.Techno.Contracts.Derivation;

namespace Telvalor.Techno.Stubs;

public class DerivationGrain : Grain, IDerivationGrain
{
    // Origin is a template's kind, or an object's parent template.
    private record Entry(string DisplayName, string GrainType, string Origin);

    private readonly Dictionary<string, Entry> _templates = new();
    private readonly Dictionary<string, Entry> _objects = new();

    public Task OnTechnoObjectCreated(string name, string displayName, string grainType, string parentTemplate)
        => Set(_objects, name, new Entry(displayName, grainType, parentTemplate));

    public Task OnTechnoObjectUpdated(string name, string displayName) => Rename(_objects, name, displayName);

    public Task OnTechnoObjectDeleted(string name) => Remove(_objects, name);

    public Task OnTemplateCreated(string name, string displayName, string grainType, string kind)
        => Set(_templates, name, new Entry(displayName, grainType, kind));

    public Task OnTemplateUpdated(string name, string displayName) => Rename(_templates, name, displayName);

    public Task OnTemplateDeleted(string name) => Remove(_templates, name);

    private static Task Set(Dictionary<string, Entry> entries, string name, Entry entry)
    {
        entries[name] = entry;
        return Task.CompletedTask;
    }

    private static Task Rename(Dictionary<string, Entry> entries, string name, string displayName)
    {
        if (entries.TryGetValue(name, out var entry))
        {
            entries[name] = entry with { DisplayName = displayName };
        }

        return Task.CompletedTask;
    }

    private static Task Remove(Dictionary<string, Entry> entries, string name)
    {
        entries.Remove(name);
        return Task.CompletedTask;
    }
}
