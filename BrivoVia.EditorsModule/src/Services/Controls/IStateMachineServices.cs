/*
 * Declares a single Reset operation for a state machine service.
 */
namespace BrivoVia.EditorsModule.Services.Controls
{
    interface IStateMachineServices
    {
        void Reset();
    }
}
