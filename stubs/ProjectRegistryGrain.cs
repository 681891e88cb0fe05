// Stand-in for the server's project registry grain: keeps in memory, per name, what
// OnGrainCreated recorded. Not the server's implementation.
using Telvalor.Techno.Contracts.ProjectRegistry;

namespace Telvalor.Techno.Stubs;

public class ProjectRegistryGrain : Grain, IProjectRegistryGrain, IProjectRegistryWriterGrain
{
    private readonly Dictionary<string, GrainDetails> _grains = new();

    public Task OnGrainCreated(string name, string grainType, Type interfaceType)
    {
        _grains[name] = new GrainDetails(name, grainType, interfaceType);
        return Task.CompletedTask;
    }

    public Task OnGrainDeleted(string name, string grainType)
    {
        _grains.Remove(name);
        return Task.CompletedTask;
    }

    public Task<GrainDetails?> GetGrainDetailsByName(string name) => Task.FromResult(_grains.GetValueOrDefault(name));
}
