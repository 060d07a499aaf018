// The project's own SolJSON invoke helper (missing from the first commit, written from its caller
// ObjectToJsonObject).
using System.Reflection;

namespace SolJSON.Convert.JSHelper
{
    public static class FastInvokeExtensions
    {
        /// <summary>
        /// Calls the method on the instance (null for a static method) and returns its result.
        /// </summary>
        public static object FastInvoke(this MethodInfo method, object instance, params object[] args)
        {
            return method.Invoke(instance, args);
        }
    }
}
