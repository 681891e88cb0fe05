/*
 * Extension methods that keep the project registry, hierarchy and derivation grains in step as
 * techno and template grains are created, updated and deleted, plus helpers to publish events,
 * guard persisted state and enforce validators. Each registry grain is fetched by a fixed key, so
 * every caller reaches the same instance. The register, update and unregister helpers await each
 * grain call in turn, so an exception from one call stops the notifications after it. Templates
 * are registered with the project registry and derivation only, while technos are also added to
 * the hierarchy.
 */
using FluentValidation;
using Telvalor.Techno.Contracts;
using Telvalor.Techno.Contracts.Derivation;
using Telvalor.Techno.Contracts.Exceptions;
using Telvalor.Techno.Contracts.Hierarchy;
using Telvalor.Techno.Contracts.ProjectRegistry;
using Telvalor.Techno.Contracts.Scope;
using Telvalor.Techno.Contracts.Template;
using Telvalor.Techno.Contracts.Events;
using Orleans;
using Orleans.Runtime;
using Orleans.Streams;

namespace Telvalor.Techno.Shared
{
    public static class TechnoGrainExtensions
    {
        /// <summary>
        /// Every event from any grain goes to one stream, under a constant id on the provider named
        /// StreamProvider, so a subscriber to that stream sees all of them.
        /// </summary>
        public static Task EmitEventAsync(this Grain self, ITechnoEvent technoGrainEvent)
        {
            var streamProvider = self.GetStreamProvider("StreamProvider");

            return streamProvider
                .GetStream<ITechnoEvent>("ProjectRepositoryStream", Guid.Empty)
                .OnNextAsync(technoGrainEvent);
        }

        /// <summary>
        /// Call this before reading state: it throws GrainNotCreatedException when storage holds no
        /// record for this grain.
        /// </summary>
        public static void ThrowIfStateIncorrect<T>(this IPersistentState<T> state)
        {
            if (!state.RecordExists)
            {
                throw new GrainNotCreatedException();
            }
        }

        public static async Task RegisterTechnoGrain(
            this ITechnoGrain grain,
            IGrainFactory factory,
            string name,
            string displayName,
            Type interfaceType,
            string parentTemplate)
        {
            var project = factory.GetGrain<IProjectRegistryWriterGrain>(Guid.Empty);
            // Uses the full name of the runtime class rather than the interface, so the concrete
            // grain type is recorded; the name is taken as non-null.
            var grainType = grain.GetType().FullName;
            
            // Calls run in sequence: registry first, then hierarchy, then derivation with the
            // parent template name.
            await project.OnGrainCreated(name, grainType!, interfaceType);
            
            var hierarchy = factory.GetGrain<IHierarchyGrain>(Guid.Empty);

            await hierarchy.OnTechnoCreated(name, displayName, grainType!);

            var derivation = factory.GetGrain<IDerivationGrain>(Guid.Empty);

            await derivation.OnTechnoObjectCreated(name, displayName, grainType!, parentTemplate);
        }

        public static async Task UpdateTechnoGrain(
            this Grain grain,
            IGrainFactory factory,
            string name,
            string displayName)
        {
            var hierarchy = factory.GetGrain<IHierarchyGrain>(Guid.Empty);

            await hierarchy.OnTechnoUpdated(name, displayName);

            var derivation = factory.GetGrain<IDerivationGrain>(Guid.Empty);

            await derivation.OnTechnoObjectUpdated(name, displayName);
        }

        public static async Task UnregisterTechnoGrain(
            this Grain grain,
            IGrainFactory factory,
            string name)
        {
            var project = factory.GetGrain<IProjectRegistryWriterGrain>(Guid.Empty);

            await project.OnGrainDeleted(name, grain.GetType().FullName!);

            var hierarchy = factory.GetGrain<IHierarchyGrain>(Guid.Empty);

            // Remove this grain from it's hierarchy parent if any.
            var parent = await hierarchy.GetParent(name);

            if (parent is not null)
            {
                // Any failure while removing the member is swallowed, so the hierarchy and
                // derivation grains are still told of the deletion.
                try
                {
                    // The scope grain is addressed with the parent's name as key and its Type as
                    // the grain class name prefix.
                    var scope = factory.GetGrain<IScopeGrain>(parent.Name, parent.Type);

                    await scope.RemoveMember(new [] { name });
                }
                catch
                {
                    
                }
            }

            await hierarchy.OnTechnoDeleted(name);

            var derivation = factory.GetGrain<IDerivationGrain>(Guid.Empty);

            await derivation.OnTechnoObjectDeleted(name);
        }
        
        public static async Task RegisterTemplateGrain(
            this ITemplateGrain grain,
            IGrainFactory factory,
            string name,
            string displayName,
            string kind,
            Type interfaceType)
        {
            var project = factory.GetGrain<IProjectRegistryWriterGrain>(Guid.Empty);
            var grainType = grain.GetType().FullName;
            
            await project.OnGrainCreated(name, grainType!, interfaceType);

            var derivation = factory.GetGrain<IDerivationGrain>(Guid.Empty);

            await derivation.OnTemplateCreated(name, displayName, grainType!, kind);
        }

        public static async Task UpdateTemplateGrain(
            this ITemplateGrain grain,
            IGrainFactory factory,
            string name,
            string displayName)
        {
            // Sends the same hierarchy notification as a techno update, then the template-specific
            // derivation call.
            var hierarchy = factory.GetGrain<IHierarchyGrain>(Guid.Empty);

            await hierarchy.OnTechnoUpdated(name, displayName);

            var derivation = factory.GetGrain<IDerivationGrain>(Guid.Empty);

            await derivation.OnTemplateUpdated(name, displayName);
        }

        public static async Task UnregisterTemplateGrain(
            this ITemplateGrain grain,
            IGrainFactory factory,
            string name)
        {
            var project = factory.GetGrain<IProjectRegistryWriterGrain>(Guid.Empty);

            await project.OnGrainDeleted(name, grain.GetType().FullName!);

            var derivation = factory.GetGrain<IDerivationGrain>(Guid.Empty);

            await derivation.OnTemplateDeleted(name);
        }
        
        public static async Task ThrowIfValidationFailsAsync<TCmd>(this IValidator<TCmd> validator, TCmd command)
        {
            var validationResult = await validator.ValidateAsync(command);
        
            if (!validationResult.IsValid)
            {
                // Messages are joined with semicolons, so errors A and B give the message "A;B",
                // thrown as a plain Exception.
                throw new Exception(string.Join(';', validationResult.Errors.Select(x => x.ErrorMessage)));
            }
        }

        public static async Task ThrowIfValidationFailsAsync<TCmd>(this IValidator<TCmd> validator, TCmd command, object state)
        {
            var validationContext = new ValidationContext<TCmd>(command);
            // Rules can read this object from the root context data under the key state, to check
            // the command against the grain's current state.
            validationContext.RootContextData["state"] = state;

            var validationResult = await validator.ValidateAsync(validationContext);

            if (!validationResult.IsValid)
            {
                throw new Exception(string.Join(';', validationResult.Errors.Select(x => x.ErrorMessage)));
            }
        }
    }
}
