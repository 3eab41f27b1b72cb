/*
 * Contract that stores and returns user name and password info per runtime detail, plus a settable
 * flag about an app kill that has already run.
 */
using BrivoVia.Infrastructure.Types.Runtime;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Deployment
{
    public interface IUserNameAndPassword
    {
        bool IsAppKillAlreadyExecute { get; set; }
        void SetUserNamePassword(RuntimeDetail runtimedetail, UserNameAndPasswordInfo userNamepasswordinfo);
        UserNameAndPasswordInfo GetUserNamePassword(RuntimeDetail runtimedetail);
    }
}
