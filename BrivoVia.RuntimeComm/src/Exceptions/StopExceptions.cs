/*
 * Declares an empty class in the runtime communication exceptions namespace.
 */
namespace BrivoVia.RuntimeComm.Exceptions
{
    /// <summary>
    /// It is internal by default, since no access modifier is given, and has no members.
    /// </summary>
    class StopExceptions
    {
    }
}
