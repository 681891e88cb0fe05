using System;
using System.Collections.Generic;
using Telvalor.Techno.Contracts.Handler;
using Telvalor.Techno.Contracts.Variable;
using Orleans;

namespace Telvalor.Techno.Shared
{
    /// <summary>
    /// Orleans matches members by these Id numbers, not by name. Keep each Id unique and never
    /// renumber or reuse one, or stored and in-flight state will deserialize into the wrong
    /// members. No list or dictionary has an initializer, so each can be null.
    /// </summary>
    [GenerateSerializer]
    public class TechnoState
    {
        [Id(0)]
        public string Name { get; set; }

        [Id(1)]
        public string DisplayName { get; set; }

        [Id(2)]
        public string Description { get; set; }

        [Id(3)]
        public DateTime CreatedUtc { get; set; }

        [Id(4)]
        public DateTime UpdatedUtc { get; set; }

        [Id(5)]
        public string CreatedBy { get; set; }

        [Id(6)]
        public string ModifiedBy { get; set; }

        [Id(7)]
        public string ParentTemplate { get; set; }

        [Id(8)]
        public List<VariableDefinition> TemplatedVariables { get; set; }

        [Id(9)]
        public List<VariableDefinition> Variables { get; set; }

        /// <summary>
        /// Init-only, so the list reference is set only at creation; its items can still change.
        /// </summary>
        [Id(10)]
        public List<EmbeddedVariableDefinition> EmbeddedVariables { get; init; }

        [Id(11)]
        public List<HandlerDefinition> TemplatedHandlers { get; set; }

        [Id(12)]
        public List<HandlerDefinition> Handlers { get; set; }

        [Id(13)]
        public Dictionary<string, string> Attributes { get; set; }
    }
}
