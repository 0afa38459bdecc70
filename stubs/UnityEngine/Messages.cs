// Part of the stand-in for the Unity engine, written for this project: calls engine messages
// (Awake, Start, Update, ...) by name, private ones too, as the engine does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>The most derived method of that name taking no argument or one, or null.</summary>
        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            lock (s_Cache)
            {
                MethodInfo found;
                if (s_Cache.TryGetValue(key, out found)) return found;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(Flags))
                    {
                        if (m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition)
                        {
                            found = m;
                            break;
                        }
                    }
                    if (found != null) break;
                }
                s_Cache[key] = found;
                return found;
            }
        }

        /// <summary>Calls the message if the type declares it; exceptions are logged, as the engine does.</summary>
        internal static object Call(object target, string name, object arg = null)
        {
            MethodInfo m = arg == null ? Find(target.GetType(), name, 0) : null;
            object[] args = null;
            if (m == null)
            {
                m = Find(target.GetType(), name, 1);
                args = new[] { arg };
                if (m != null && arg != null && !m.GetParameters()[0].ParameterType.IsInstanceOfType(arg)) m = null;
            }
            if (m == null) return null;
            return Invoke(target, m, args);
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
                return null;
            }
        }

        internal static int ExecutionOrder(Type type)
        {
            DefaultExecutionOrder a = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
            return a == null ? 0 : a.order;
        }
    }
}
