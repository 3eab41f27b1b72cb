/*
 * Declares AppSetBinding, a Prism event that reuses the BindingPayload type declared with
 * AppSelectBinding.
 */
using Prism.Events;


namespace BrivoVia.EditorsModule.Events
{
    public class AppSetBinding : PubSubEvent<BindingPayload> { }
}
