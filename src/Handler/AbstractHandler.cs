/*
 * Provides the common base for variable handlers that pair a typed definition with a typed state
 * persisted as JSON. InitializeAsync keeps the init data and restores _state from the saved JSON
 * when it is not blank. It then merges the templated and instanced definitions and fills
 * _definition from the merged parameter values according to HandlerParams. Validate performs the
 * same merge and fill on a fresh definition object and defers the decision to ValidateInternal.
 * Subclasses supply the kind, parameters, priority and value processing, and can report state
 * through StateChangedResult.
 */
using System.Text.Json;
using Orleans.Streams;
using Telvalor.Techno.Contracts.Handler;
using Telvalor.Techno.Contracts.Variable;

namespace Telvalor.Techno.Shared.Handler
{
    public abstract class AbstractHandler<T_DEFINITION, T_STATE>: IVariableHandler
        where T_DEFINITION : new()
        where T_STATE : new()
    {
        /// <summary>
        /// Stays null until InitializeAsync runs, so TechnoObjectName and StreamProvider must not
        /// be read before initialization.
        /// </summary>
        protected HandlerInitializeData _data = null!;
        protected T_DEFINITION _definition = new ();
        /// <summary>
        /// Kept as a default-constructed T_STATE whenever no saved state is restored.
        /// </summary>
        protected T_STATE _state = new ();

        public abstract string HandlerKind { get; }

        public string VariableName { get; protected set; } = null!;

        /// <summary>
        /// By default all handlers of one kind fall into one uniqueness group, and subclasses may
        /// override this.
        /// </summary>
        public virtual string UniquenessGroupName => HandlerKind;

        public abstract HandlerParam[] HandlerParams { get; }

        public abstract int HandlerPriority { get; }

        public virtual bool IsVirtual => false;

        public bool Validate(HandlerDefinition templatedDefinition, HandlerDefinition instancedDefinition)
        {
            var mergedDefinition = MergeDefinitions(templatedDefinition, instancedDefinition);
            // A fresh instance is filled here, so validating never changes this handler's own
            // _definition and works on an uninitialized handler, as UpdateTechnoValidator uses it.
            var definition = new T_DEFINITION();
            HandlerHelpers.FillDefinition(HandlerParams, mergedDefinition.HandlerParamValues, definition);

            return ValidateInternal(definition);
        }

        public virtual Task InitializeAsync(HandlerInitializeData data)
        {
            _data = data;

            // A null saved state is treated as empty, so a blank or whitespace-only value leaves
            // _state at its default.
            var json = data.GetHandlerState() ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(json))
            {
                _state = JsonSerializer.Deserialize<T_STATE>(json)!;
            }

            // Uses the same merge as Validate, so the runtime definition is built from the same
            // inputs that were validated.
            var mergedDefinition = MergeDefinitions(data.TemplatedDefinition, data.InstancedDefinition);
            VariableName = mergedDefinition.VariableName;
            
            HandlerHelpers.FillDefinition(HandlerParams, mergedDefinition.HandlerParamValues, _definition);

            return Task.CompletedTask;
        }

        public abstract IAsyncEnumerable<IVariableHandlerResult> ProcessVariableValue(ProcessingVariableValue value);

        public HandlerDefinition MergeDefinitions(HandlerDefinition templatedDefinition,
            HandlerDefinition instancedDefinition)
            => HandlerHelpers.MergeDefinitions(templatedDefinition, instancedDefinition);

        protected abstract bool ValidateInternal(T_DEFINITION definition);

        protected string TechnoObjectName => _data.TechnoObjectName;

        protected IStreamProvider StreamProvider => _data.StreamProvider;

        /// <summary>
        /// Serializes the current _state on each access into a StateResult keyed by HandlerKind and
        /// VariableName, with processing allowed to continue; kind "Alarm" and variable "Temp" give
        /// the key "Alarm-Temp".
        /// </summary>
        protected StateResult StateChangedResult => new(HandlerKind, VariableName, JsonSerializer.Serialize(_state), true);

        // Коллекция методов для простого создания параметров хэндлеров

        protected static HandlerParam BoolParam(string name, string defaultValue = "true") =>
            new(name, HandlerParamKind.Bool, defaultValue);

        /// <summary>
        /// Defaults are given as text in the form of their kind, such as "0" here or "00:00:00" for
        /// TimeSpan, while string and variable-reference parameters default to an empty string.
        /// </summary>
        protected static HandlerParam DoubleParam(string name, string defaultValue = "0") =>
            new(name, HandlerParamKind.Double, defaultValue);

        protected static HandlerParam TimeSpanParam(string name, string defaultValue = "00:00:00") =>
            new(name, HandlerParamKind.TimeSpan, defaultValue);

        protected static HandlerParam IntegerParam(string name, string defaultValue = "0") =>
            new(name, HandlerParamKind.Integer, defaultValue);

        protected static HandlerParam StringParam(string name, string defaultValue = "") =>
            new(name, HandlerParamKind.String, defaultValue);

        protected static HandlerParam VariableReferenceParam(string name, string defaultValue = "") =>
            new(name, HandlerParamKind.VariableReference, defaultValue);
    }
}
