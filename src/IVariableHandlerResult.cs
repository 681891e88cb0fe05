/*
 * Result applied to the operative state; ProceedProcessing flags whether processing continues.
 */
namespace Telvalor.Techno.Shared
{
    public interface IVariableHandlerResult
    {
        void Apply(TechnoOperativeState state);

        bool ProceedProcessing { get; }
    }
}
