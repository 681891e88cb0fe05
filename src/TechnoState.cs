/*
 * Defines the Orleans-serializable state of a techno, split into two records. One holds its
 * definition: names, audit fields, variable and handler definitions, and attributes. The other
 * holds runtime data: variable values, handler states and active alarms.
 */
using System.Linq.Expressions;
using Orleans;
using Telvalor.Techno.Contracts;
using Telvalor.Techno.Contracts.Exceptions;
using Telvalor.Techno.Contracts.Template;
using Telvalor.Techno.Contracts.Variable;
using Telvalor.Techno.Contracts.Exchange;
using Telvalor.Techno.Contracts.Handler;

namespace Telvalor.Techno.Shared
{
    /// <summary>
    /// Every dictionary starts empty rather than null, so callers can add entries without a null
    /// check.
    /// </summary>
    [GenerateSerializer]
    public class TechnoOperativeState
    {
        [Id(0)]
        public Dictionary<string, OperativeVariableState> VariableValues { get; set; } = new();

        [Id(1)]
        public Dictionary<string, string> HandlerStates { get; set; } = new();

        /// <summary>
        /// Alarms are keyed by Guid; a repeated id overwrites the entry through the indexer, or
        /// throws through Add.
        /// </summary>
        [Id(2)]
        public Dictionary<Guid, AlarmMessage> ActiveAlarms { get; set; } = new();
    }

    /// <summary>
    /// Orleans matches members by these Id numbers, not by name. Keep each Id unique and never
    /// renumber or reuse one, or stored and in-flight state will deserialize into the wrong
    /// members.
    /// </summary>
    [GenerateSerializer]
    public class TechnoState
    {
        [Id(0)]
        public string? Name { get; set; }

        [Id(1)]
        public string? DisplayName { get; set; }

        [Id(2)]
        public string? Description { get; set; }

        /// <summary>
        /// Both timestamps stay at DateTime.MinValue until assigned.
        /// </summary>
        [Id(3)]
        public DateTime CreatedUtc { get; set; } = DateTime.MinValue;

        [Id(4)]
        public DateTime UpdatedUtc { get; set; } = DateTime.MinValue;

        [Id(5)]
        public string CreatedBy { get; set; } = string.Empty;

        [Id(6)]
        public string ModifiedBy { get; set; } = string.Empty;

        [Id(7)]
        public string? ParentTemplate { get; set; }

        [Id(8)]
        public List<VariableDefinition> TemplatedVariables { get; set; } = new();

        [Id(9)]
        public List<VariableDefinition> Variables { get; set; } = new();

        /// <summary>
        /// It has no setter, so code extends this list in place rather than replacing it.
        /// </summary>
        [Id(10)]
        public virtual List<EmbeddedVariableDefinition> EmbeddedVariables { get; } = new();

        [Id(11)]
        public List<HandlerDefinition> TemplatedHandlers { get; set; } = new();

        [Id(12)]
        public List<HandlerDefinition> Handlers { get; set; } = new();

        [Id(13)]
        public Dictionary<string, string> Attributes { get; set; } = new();
    }
}
