/*
 * Validates a create-instance command with FluentValidation before it runs. An optional parent
 * template must exist in the project registry grain. Handlers must be unique per kind and
 * variable, of a known kind, and accepted by their matching handler. Variable names must be unique
 * within the instance and, when a parent is named, also against the templated variables. Each rule
 * reports its own message, so one command can fail several rules at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using FluentValidation;
using Orleans;
using Telvalor.Techno.Contracts.CommandModels;
using Telvalor.Techno.Contracts.Handler;
using Telvalor.Techno.Contracts.ProjectRegistry;
using Telvalor.Techno.Contracts.Variable;
using Orleans.Runtime;

namespace Telvalor.Techno.Shared;

public class CreateTechnoValidator<T> : AbstractValidator<T> where T : CreateTechnoInstanceCommandModel
{
    public CreateTechnoValidator(IGrainFactory factory, IEnumerable<IVariableHandler> availableHandlers)
    {
        // This rule is skipped for a null or empty name; otherwise the registry grain keyed by
        // Guid.Empty is asked for details, and a null result fails the rule.
        RuleFor(c => c.ParentTemplate)
            .MustAsync(async (command, parentTemplate, cancel) =>
                await factory.GetGrain<IProjectRegistryGrain>(Guid.Empty)
                    .GetGrainDetailsByName(parentTemplate) is not null)
            .When(x => !string.IsNullOrEmpty(x.ParentTemplate))
            .WithName("Parent template")
            .WithMessage("Parent template not found");

        // The key joins kind and variable name, so kind "A" on variable "x" twice collides as
        // "A-x", while one kind on different variables passes.
        RuleFor(c => c.Handlers)
            .Must(handlers => !handlers.GroupBy(x => $"{x.HandlerKind}-{x.VariableName}").Any(x => x.Count() > 1))
            .WithMessage("Duplication of handlers");
        
        RuleFor(c => c.Handlers)
            .Must(handlers =>
            {
                foreach(var it in handlers)
                {
                    // Each handler needs at least one available handler of the same kind; the
                    // first unmatched one ends the check.
                    if (!availableHandlers.Any(x => x.HandlerKind == it.HandlerKind))
                        return false;
                }

                return true;
            })
            .WithMessage("Unknown handler kind");

        RuleFor(c => c.Handlers)
            .Must((command, handlers) =>
            {
                foreach (var handler in handlers)
                {
                    // This is null when the templated handlers hold no entry of this kind and
                    // variable, and it is passed to Validate as is.
                    var parentTemplateHandlerDefinition = command.TemplatedHandlers
                        .FirstOrDefault(x =>
                            x.HandlerKind == handler.HandlerKind && x.VariableName == handler.VariableName);

                    var availableHandler = availableHandlers.FirstOrDefault(x => x.HandlerKind == handler.HandlerKind);
                    
                    if (availableHandler is null || !availableHandler.Validate(parentTemplateHandlerDefinition, handler))
                    {
                        return false;
                    }
                }

                return true;
            })
            .WithMessage("Bad handler definition");
        
        //All of the variable names are unique and does not duplicate with parent variable names
        RuleForEach(c => c.Variables)
            .SetValidator(new VariableNameValidator());

        RuleFor(c => c.Variables)
            .Must((command, variables, context) =>
            {
                return !variables
                    .Select(x => x.Name)
                    .GroupBy(x => x)
                    .Any(x => x.Count() > 1);
    
            })
            .WithMessage("Duplication of variable names");

        // Local names are concatenated with templated names, so a name declared in both counts
        // twice and fails.
        RuleFor(c => c.ParentTemplate)
            .Must((command, parentTemplate) => command.Variables.Select(x => x.Name).Concat(command.TemplatedVariables.Select(x => x.Name))
                .GroupBy(x => x)
                .Count(x => x.Count() > 1) == 0)
            .When(x => !string.IsNullOrEmpty(x.ParentTemplate))
            .WithName("Parent template")
            .WithMessage("Ambiguous variable name in instance");

        // A handler may target either a local or a templated variable; without a parent template
        // this check is skipped.
        RuleFor(c => c.Handlers)
            .Must((command, handlers) =>
                handlers.All(handler => command.TemplatedVariables.Any(x => x.Name == handler.VariableName) || command.Variables.Any(x => x.Name == handler.VariableName)))
            .When(x => !string.IsNullOrEmpty(x.ParentTemplate))
            .WithName("Handlers variables")
            .WithMessage("No variable for a handler");
    }
}
