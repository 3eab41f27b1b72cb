/*
 * Service-locator contract: resolve instances by type or by contract name, register named
 * instances, check for a named instance, and derive an instance name from a runtime detail.
 */
using BrivoVia.Infrastructure.Types.Runtime;
using System;

namespace BrivoVia.Infrastructure.Interfaces
{
    public interface IDependency
    {
        T Resolve<T>() where T : class;
        T Resolve<T>(string contractName) where T : class;
        bool ContainsInstance<T>(string key) where T : class;
        void RegisterInstance<T>(string name, T type) where T : class;
        object GetExportedValue(Type t);
        string GetInstanceName(RuntimeDetail runtimeDetail);
    }
}
