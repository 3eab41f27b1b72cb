/*
 * Keeps one set of credentials per runtime in a dictionary and is exported through MEF as the
 * IUserNameAndPassword service. Callers store credentials with SetUserNamePassword and later read
 * them back with GetUserNamePassword. The constructor only creates an empty map, so nothing can be
 * read until something has been set.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Deployment;
using BrivoVia.Infrastructure.Types.Runtime;

namespace BrivoVia.DrmComm.Deployment.IdeDeployment
{
   [Export(typeof(IUserNameAndPassword))]
      public class UserNameAndPassword : IUserNameAndPassword
    {
        private Dictionary<RuntimeDetail, UserNameAndPasswordInfo> _UserNameAndPassword;
        public bool IsAppKillAlreadyExecute { get; set; }

        [ImportingConstructor]
        public UserNameAndPassword(IDependency dependency)
        {
            _UserNameAndPassword = new Dictionary<RuntimeDetail, UserNameAndPasswordInfo>();
        }
        /// <summary>
        /// Only the first credentials stored for a runtime are kept. A later call with the same key
        /// leaves the stored value as it is and does not throw.
        /// </summary>
        public void SetUserNamePassword(RuntimeDetail runtimedetail, UserNameAndPasswordInfo userNamepasswordinfo)
        {
            if (!_UserNameAndPassword.ContainsKey(runtimedetail))
            {
                _UserNameAndPassword.Add(runtimedetail, userNamepasswordinfo);
            }
        }

        /// <summary>
        /// Returns the credentials stored for the runtime, or null when none were set for that key.
        /// </summary>
        public UserNameAndPasswordInfo GetUserNamePassword(RuntimeDetail runtimedetail)
        {
            if (_UserNameAndPassword.ContainsKey(runtimedetail))
            {

                UserNameAndPasswordInfo userNameAndPasswordInfo;
                if (_UserNameAndPassword.TryGetValue(runtimedetail, out userNameAndPasswordInfo) == false)
                {
                    return null;
                }
                else
                {
                    return userNameAndPasswordInfo;
                }
            }
            return null;
        }

    }
}
