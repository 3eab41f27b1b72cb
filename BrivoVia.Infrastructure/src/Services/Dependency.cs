using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Types.Runtime;

namespace BrivoVia.Infrastructure.Services
{
    /// <summary>
    /// IDependency over the MEF container that the bootstrapper exports into itself. An instance
    /// registered under a name is an export of that contract name with the type T, so it is found
    /// by Resolve&lt;T&gt;(name), and by Resolve&lt;T&gt;() when the name is T's default contract
    /// name (its full name, as ProjectCommandsModule registers the transferer and launcher).
    /// </summary>
    [Export(typeof(IDependency))]
    public class Dependency : IDependency
    {
        private readonly CompositionContainer _container;
        private readonly Dictionary<Tuple<Type, string>, ComposablePart> _registered = new Dictionary<Tuple<Type, string>, ComposablePart>();

        [ImportingConstructor]
        public Dependency(CompositionContainer container)
        {
            _container = container;
        }

        public T Resolve<T>() where T : class
        {
            return _container.GetExportedValue<T>();
        }

        /// <summary>
        /// Null when nothing of type T is registered under the name.
        /// </summary>
        public T Resolve<T>(string contractName) where T : class
        {
            return _container.GetExportedValueOrDefault<T>(contractName);
        }

        public bool ContainsInstance<T>(string key) where T : class
        {
            return _container.GetExports<T>(key).Any();
        }

        /// <summary>
        /// Registering the same type and name again replaces the earlier instance.
        /// </summary>
        public void RegisterInstance<T>(string name, T type) where T : class
        {
            var key = Tuple.Create(typeof(T), name);
            lock (_registered)
            {
                var batch = new CompositionBatch();
                if (_registered.TryGetValue(key, out var earlier))
                {
                    batch.RemovePart(earlier);
                }
                _registered[key] = batch.AddExportedValue(name, type);
                _container.Compose(batch);
            }
        }

        public object GetExportedValue(Type t)
        {
            return _container.GetExports(t, null, null).Single().Value;
        }

        /// <summary>
        /// "DeviceName.RuntimeName", the name the runtime's providers and starters are registered
        /// under.
        /// </summary>
        public string GetInstanceName(RuntimeDetail runtimeDetail)
        {
            return runtimeDetail.DeviceName + "." + runtimeDetail.RuntimeName;
        }
    }
}
