using System;
using System.Collections.Generic;
using System.Reflection;

namespace BrivoVia.Tests.Support
{
    /// <summary>
    /// An interface answered by a function of the member's name and arguments; value-typed
    /// results default when it gives null. It records the members called.
    /// </summary>
    public class Stand : DispatchProxy
    {
        public Func<string, object[], object> Answer = (name, args) => null;
        public readonly List<string> Calls = new List<string>();

        public static T Of<T>(out Stand stand, Func<string, object[], object> answer = null)
        {
            var proxy = Create<T, Stand>();
            stand = (Stand)(object)proxy;
            stand.Answer = answer ?? stand.Answer;
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Calls.Add(targetMethod.Name);
            var type = targetMethod.ReturnType;
            var result = Answer(targetMethod.Name, args);
            return result != null && type.IsInstanceOfType(result) ? result
                : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}
