/*
 * Stores a serialized handler state in HandlerStates under a "kind-variable" key, such as
 * "Counter-Level", and the caller decides whether processing proceeds.
 */
namespace Telvalor.Techno.Shared.Handler
{
    public readonly struct StateResult : IVariableHandlerResult
    {
        private readonly string _key;
        private readonly string _value;

        public StateResult(string handlerKind, string variableName, string stateValue, bool shouldProceed)
        {
            _key = handlerKind + "-" + variableName;
            _value = stateValue;
            ProceedProcessing = shouldProceed;
        }

        public bool ProceedProcessing { get; }

        public void Apply(TechnoOperativeState state)
        {
            // Overwrites any earlier state stored under the same key.
            state.HandlerStates[_key] = _value;
        }
    }
}
