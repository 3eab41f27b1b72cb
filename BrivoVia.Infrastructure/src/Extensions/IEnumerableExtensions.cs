using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BrivoVia.Infrastructure.Extensions
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Executes an action on all elements of the given IEnumerable
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // iterate through all elements in the "source"-IEnumerable
            foreach(T element in source)
            {
                // execute the action on the current element
                action(element);
            }
        }

        /// <summary>
        /// Stops at the first null result and returns null. A false result is remembered, but
        /// iteration continues. An empty source gives true.
        /// </summary>
        public static bool? NullReturnForEach<T>(this IEnumerable<T> source, Func<T, bool?> func)
        {
            bool? returnValue = true;

            foreach (T el in source)
            {
                bool? func_rv = func(el);
                if (!func_rv.HasValue)
                {
                    returnValue = null;
                    break;
                }
                else
                {
                    if (func_rv == false)
                    {
                        returnValue = false;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the first result that is not true (false or null) without calling func on later
        /// elements. An empty source gives true.
        /// </summary>
        public static bool? NotTrueReturnForEach<T>(this IEnumerable<T> source, Func<T, bool?> func)
        {
            foreach (T el in source)
            {
                bool? rv = func(el);
                if (rv != true)
                {
                    return rv;
                }
            }

            return true;
        }

        /// <summary>
        /// Executes a given func on all elements in the enumerable. The func gets the current element.
        /// Returned values get storred in a IEnumerable<bool>
        /// In the end return true, if all calls returned true, otherwise false
        /// </summary>
        /// <typeparam name="T">Type of elements in enumerable</typeparam>
        /// <returns>False if any call returned false, otherwise true</returns>
        public static bool ReturnOnErrorForEach<T>(this IEnumerable<T> source, Func<T, bool> func)
        {
            // Select is lazy and All stops at the first false, so func is not called for the
            // elements after it.
            return source.Select(func).All(rv => rv);
        }


        /// <summary>
        /// Executes a given async func on all elements in the enumerable. The func gets the current element.
        /// </summary>
        public static async Task<bool> AsyncContinueOnErrorForEach<T>(this IEnumerable<T> source, Func<T, Task<bool>> func)
        {
            // Each call is awaited before the next starts, and a false result is remembered while
            // the loop goes on.
            bool result = true;
            foreach (T el in source)
            {
                bool rv = await func(el);
                if (!rv)
                {
                    result = false;
                }
            }

            return result;
        }



        /// <summary>
        /// Executes a given async func on all elements in the enumerable. The func gets the current element.
        /// </summary>
        public static async Task<bool> AsyncNoReturnForEach<T>(this IEnumerable<T> source, Func<T, Task<bool>> func)
        {
            bool frv = true;

            foreach (T el in source)
            {
                bool rv = await func(el);
                // Every element is processed. A false result only changes the final value.
                frv = rv && frv;
            }

            return frv;
        }

        /// <summary>
        /// Executes a given func on all elements in the enumerable. The func gets the current element and returns true or false.
        /// </summary>
        public static bool ContinueOnErrorForEach<T>(this IEnumerable<T> source, Func<T, bool> func)
        {
            Thread.Sleep(300);
            // The non-short-circuit & keeps func running for every element. With && the rest would
            // be skipped after the first false.
            return source.Aggregate(true, (current, element) => current & func(element));
        }

        /// <summary>
        /// Joins all elements of the given IEnumerable into a comma separated string
        /// </summary>
        public static string ToString<T>(this IEnumerable<T> source)
        {
            // A plain source.ToString() binds to the instance method, so this needs a static call
            // or an explicit type argument.
            return string.Join(",", source);
        }
    }
}
