/*
 * Applies one alarm message to the active-alarm table of the operative state, adding, replacing or
 * removing an entry by its AlarmId, and always lets processing continue.
 */
using Telvalor.Techno.Contracts.Exchange;

namespace Telvalor.Techno.Shared.Handler
{
    public readonly struct AlarmResult : IVariableHandlerResult
    {
        private readonly AlarmMessage _alarm;

        public AlarmResult(AlarmMessage alarm)
        {
            _alarm = alarm;
        }

        public bool ProceedProcessing => true;

        public void Apply(TechnoOperativeState state)
        {
            switch (_alarm.AlarmKind)
            {
                case AlarmMessage.Kind.AppearOrChange:
                    {
                        // Indexer assignment inserts or overwrites, so repeated messages for one
                        // AlarmId replace the entry instead of adding another.
                        state.ActiveAlarms[_alarm.AlarmId] = _alarm;
                        break;
                    }
                case AlarmMessage.Kind.Disappear:
                    {
                        state.ActiveAlarms.Remove(_alarm.AlarmId);
                        break;
                    }
                default:
                    // Any other kind throws, so Apply fails rather than leaving the alarm table
                    // silently unchanged.
                    throw new ArgumentOutOfRangeException(nameof(AlarmMessage.AlarmKind), _alarm.AlarmKind, "Unknown alarm kind");
            }
        }
    }
}
