/*
 * Registers a grain interface in dependency injection so that it resolves to one fixed grain.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Orleans;

namespace Telvalor.Techno.Shared;

public static class ServiceCollectionExtensions
{
#pragma warning disable CA1062 // Validate arguments of public methods
    /// <summary>
    /// Each resolve asks the grain factory for key Guid.Empty, so every consumer gets the same
    /// grain identity.
    /// </summary>
    public static void AddSingletonGrain<T>(
        this IServiceCollection services)
        where T : class, IGrainWithGuidKey =>
        services.AddTransient(sp =>
            sp.GetService<IGrainFactory>().GetGrain<T>(Guid.Empty));
}
