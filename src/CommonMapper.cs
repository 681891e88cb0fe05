/*
 * Copies edits from an update command onto a stored techno state and turns that state into a
 * read-only projection. ApplyTo changes the state in place, and MapToProjection reads from it.
 * Calling them in that order makes a projection that shows the update.
 */
using Telvalor.Techno.Contracts;
using Telvalor.Techno.Contracts.CommandModels;
using Telvalor.Techno.Contracts.Variable;

namespace Telvalor.Techno.Shared;

public static class CommonMapper
{
    public static void ApplyTo(
        this UpdateTechnoCommandModel commandModel, 
        TechnoState state, 
        DateTime updatedAt)
    {
        state.DisplayName = commandModel.DisplayName;
        state.Description = commandModel.Description;
        // A null collection in the command keeps the current one, so an update can leave
        // variables, handlers or attributes unchanged. DisplayName and Description are set even
        // when they are null.
        state.Variables = commandModel.Variables ?? state.Variables;
        state.Handlers = commandModel.Handlers ?? state.Handlers;
        state.Attributes = commandModel.Attributes ?? state.Attributes;
        state.UpdatedUtc = updatedAt;
        state.ModifiedBy = commandModel.UpdatedBy;
    }

    public static TechnoProjection MapToProjection(this TechnoState state)
    {
        return
            new TechnoProjection(
                state.Name,
                state.DisplayName,
                state.Description,
                state.CreatedUtc,
                state.UpdatedUtc,
                state.ParentTemplate,
                state.CreatedBy,
                state.ModifiedBy,
                state.Attributes,
                new List<VariableDefinition>(state.EmbeddedVariables),
                state.TemplatedVariables,
                state.Variables,
                state.TemplatedHandlers,
                state.Handlers);
    }
}
