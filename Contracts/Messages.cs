namespace Telvalor.Techno.Contracts.Exchange
{
    [GenerateSerializer]
    public class AlarmMessage
    {
        public enum Kind
        {
            AppearOrChange,
            Disappear
        }

        [Id(0)]
        public Guid AlarmId { get; set; }

        [Id(1)]
        public Kind AlarmKind { get; set; }
    }
}

namespace Telvalor.Techno.Contracts.Exceptions
{
    /// <summary>
    /// Thrown to a grain's caller when the grain's state was never written.
    /// </summary>
    [GenerateSerializer]
    public class GrainNotCreatedException : Exception
    {
    }
}
