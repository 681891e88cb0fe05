/*
 * Closes the generic update validator over UpdateTechnoCommandModel, handing the grain factory and
 * available handlers straight to its base constructor.
 */
using System.Collections.Generic;
using Telvalor.Techno.Contracts.CommandModels;
using Orleans;

namespace Telvalor.Techno.Shared;

public class UpdateTechnoValidator : UpdateTechnoValidator<UpdateTechnoCommandModel>
{
    public UpdateTechnoValidator(IGrainFactory factory, IEnumerable<IVariableHandler> availableHandlers) : base(factory, availableHandlers)
    {
    }
}
