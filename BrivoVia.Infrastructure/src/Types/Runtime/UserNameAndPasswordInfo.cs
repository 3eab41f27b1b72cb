namespace BrivoVia.Infrastructure.Types.Runtime
{
    /// <summary>
    /// Login for a remote device, kept per runtime for the session.
    /// </summary>
    public class UserNameAndPasswordInfo
    {
        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
