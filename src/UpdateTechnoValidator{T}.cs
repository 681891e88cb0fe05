/*
 * Defines FluentValidation rules for an update command. The handler list fails on duplicate
 * kind-variable pairs, on kinds that no registered handler exposes, and on definitions that the
 * matching handler rejects after merging with its template counterpart. Variables fail on names
 * that break the naming regex, on duplicate names, and on names that already exist among the
 * template's variables. Rules that consult the template read a TechnoState from
 * RootContextData["state"], so the caller must put it there before validating.
 */
using FluentValidation;
using Orleans;
using Telvalor.Techno.Contracts.CommandModels;
using Telvalor.Techno.Contracts.Handler;

namespace Telvalor.Techno.Shared
{
    public class UpdateTechnoValidator<T>: AbstractValidator<T> where T : UpdateTechnoCommandModel
    {
        public UpdateTechnoValidator(IGrainFactory factory, IEnumerable<IVariableHandler> availableHandlers)
        {
            RuleFor(c => c.Handlers).Must(handlers =>
                {
                    if (handlers is null) return true;
                    // Uses the same "kind-variable" key as StateResult, so two entries with kind
                    // "Alarm" and variable "Temp" fail.
                    return !handlers.GroupBy(x => x.HandlerKind + "-" + x.VariableName).Any(x => x.Count() > 1);
                })
                .WithMessage("Duplication of handlers");
            
            RuleFor(c => c.Handlers).Must((command, handlers) =>
                {
                    if (handlers is not null)
                    {
                        foreach (var it in handlers)
                        {
                            // A single handler whose kind matches no registered handler fails the
                            // whole list.
                            if (!availableHandlers.Any(x => x.HandlerKind == it.HandlerKind))
                            {
                                return false;
                            }
                        }
                    }

                    return true;
                })
                .WithMessage("Unknown handler kind");


            RuleFor(c => c.Handlers).Must((command, handlers, context) =>
                {
                    // The "state" entry is read without a check, so validation depends on the
                    // caller supplying it.
                    var state = context.RootContextData["state"] as TechnoState;
                    if (handlers is not null)
                    {
                        foreach (var it in handlers)
                        {
                            // Matched on both kind and variable, this is null when the handler
                            // exists only in the instance and is passed to Validate as is.
                            var templatedDefinition =
                                state!.TemplatedHandlers.FirstOrDefault(x =>
                                    x.HandlerKind == it.HandlerKind && x.VariableName == it.VariableName);
                            var handler = availableHandlers.FirstOrDefault(x => x.HandlerKind == it.HandlerKind);
                            // Uses the first registered handler of that kind and stops at the
                            // first rejected definition.
                            if (handler == null || !handler.Validate(templatedDefinition!, it)) return false;
                        }
                    }

                    return true;
                })
                .WithMessage("Bad handler definition");


            RuleForEach(c => c.Variables)
                .SetValidator(new VariableNameValidator());

            RuleFor(c => c.Variables).Must((command, variables, context) =>
                {
                    if (variables is null) return true;

                    var names = variables.Select(x => x.Name);
                    // Counts names that occur more than once, so ["a", "b", "a"] gives 1 and the
                    // rule fails.
                    var count = names.GroupBy(x => x).Count(x => x.Count() > 1);
                    return count == 0;
                })
                .WithMessage("Duplication of variable names");

            RuleFor(c => c.Variables).Must((command, variables, context) =>
                {
                    if (variables is null) return true;

                    var state = context.RootContextData["state"] as TechnoState;
                    // The join yields one item for each instance variable whose name already
                    // exists among the template variables, and any match fails the rule.
                    var instanced = state!.TemplatedVariables
                        .Join(variables,
                            k => k.Name,
                            v => v.Name,
                            (t, i) => true);
                    return !instanced.Any();
                })
                .WithMessage("Ambiguous variable name in instance").WithName("Parent template");
        }
    }

    public class VariableNameValidator : AbstractValidator<Contracts.Variable.VariableDefinition>
    {
        public VariableNameValidator()
        {
            // The name must match the shared variable-name regex from the contracts.
            RuleFor(v => v.Name).Must( name =>  Contracts.NamingRules.VariableNameRuleRegex.Match(name).Success)
                .WithMessage(v => $"The name {v.Name} doesn't match naming rules .");
        }
    }
}
