/*
 * Binds the generic CreateTechnoValidator to CreateTechnoInstanceCommandModel, passing the grain
 * factory and variable handlers unchanged to its base constructor.
 */
using FluentValidation;
using Orleans;
using Telvalor.Techno.Contracts;
using Telvalor.Techno.Contracts.CommandModels;
using Telvalor.Techno.Contracts.Exceptions;
using Telvalor.Techno.Contracts.Template;

namespace Telvalor.Techno.Shared
{
    public class CreateTechnoValidator : CreateTechnoValidator<CreateTechnoInstanceCommandModel>
    {
        public CreateTechnoValidator(IGrainFactory factory, IEnumerable<IVariableHandler> availableHandlers) : base (factory, availableHandlers)
        {
        }
    }
}
