/*
 * Declares the grain contracts that a techno object or template reports its life to. The project
 * registry records each grain's name, class and interface, the hierarchy and derivation grains
 * follow names and display names, and a scope grain holds members. The callers here reach the
 * Guid-keyed grains at Guid.Empty, so each acts as one shared instance. On delete, the parent that
 * GetParent finds names the scope grain asked to RemoveMember, and the hierarchy and derivation
 * grains are told after it.
 */
namespace Telvalor.Techno.Contracts.ProjectRegistry
{
    [GenerateSerializer]
    public record GrainDetails(string Name, string GrainType, Type InterfaceType);

    public interface IProjectRegistryGrain : IGrainWithGuidKey
    {
        /// <summary>
        /// Null when no grain is registered under the name.
        /// </summary>
        Task<GrainDetails?> GetGrainDetailsByName(string name);
    }

    public interface IProjectRegistryWriterGrain : IGrainWithGuidKey
    {
        Task OnGrainCreated(string name, string grainType, Type interfaceType);

        Task OnGrainDeleted(string name, string grainType);
    }
}

namespace Telvalor.Techno.Contracts.Hierarchy
{
    [GenerateSerializer]
    public record HierarchyParent(string Name, string Type);

    public interface IHierarchyGrain : IGrainWithGuidKey
    {
        Task OnTechnoCreated(string name, string displayName, string grainType);

        Task OnTechnoUpdated(string name, string displayName);

        Task OnTechnoDeleted(string name);

        Task<HierarchyParent?> GetParent(string name);
    }
}

namespace Telvalor.Techno.Contracts.Derivation
{
    public interface IDerivationGrain : IGrainWithGuidKey
    {
        Task OnTechnoObjectCreated(string name, string displayName, string grainType, string parentTemplate);

        Task OnTechnoObjectUpdated(string name, string displayName);

        Task OnTechnoObjectDeleted(string name);

        Task OnTemplateCreated(string name, string displayName, string grainType, string kind);

        Task OnTemplateUpdated(string name, string displayName);

        Task OnTemplateDeleted(string name);
    }
}

namespace Telvalor.Techno.Contracts.Scope
{
    /// <summary>
    /// Keyed by the scope's name, with its grain class name as the prefix.
    /// </summary>
    public interface IScopeGrain : IGrainWithStringKey
    {
        Task RemoveMember(string[] names);
    }
}

namespace Telvalor.Techno.Contracts.Template
{
    public interface ITemplateGrain : IGrainWithStringKey
    {
    }
}

namespace Telvalor.Techno.Contracts.Events
{
    public interface ITechnoEvent
    {
    }
}
