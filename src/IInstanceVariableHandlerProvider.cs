/*
 * Describes the per-instance component that sets up, rebuilds and tears down variable handlers,
 * accepts manual and embedded variable values and reports variable states.
 */
using Orleans.Runtime;
using Telvalor.Techno.Contracts;
using Telvalor.Techno.Contracts.Handler;
using Telvalor.Techno.Contracts.Variable;

namespace Telvalor.Techno.Shared
{
    public interface IInstanceVariableHandlerProvider
    {
        /// <summary>
        /// The techno state is passed as a factory that is called later, alongside the operative
        /// state and the stream namespace.
        /// </summary>
        Task Initialize<TState>(Func<IPersistentState<TState>> getState, IPersistentState<TechnoOperativeState> opState, string variableStreamNamespace ) where TState : TechnoState;

        Task UninitializeAsync();

        Task RebuildVariableHandlersAsync();

        Task SetVariableValue(IReadOnlyCollection<ManualVariableValue> values);

        Task SetEmbeddedVariableValues(string name, Variant value);

        Task<IReadOnlyCollection<VariableState>> GetVariableStates();

        Task<VariableState> GetVariableState(string variableName);
    }
}
