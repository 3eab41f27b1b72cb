/*
 * Says whether a binding target is an app or a service.
 */
namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    public enum BindingTargetType
    {
        app,
        service
    }
}
