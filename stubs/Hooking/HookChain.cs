// Plain stand-in for the hook library's detour chaining: one helper that runs a stand-in method's hooks around its body.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace MonoMod.RuntimeDetour
{
    /// <summary>
    /// The hooks of one hooked method, keyed by its orig/hook delegate pair. The hook added last
    /// runs first; each gets an orig that runs the next hook, then the body.
    /// </summary>
    public static class HookChain<TOrig, THook> where TOrig : Delegate where THook : Delegate
    {
        private static readonly List<THook> hooks = new();
        private static TOrig chain;
        private static TOrig chainBody;

        public static void Add(THook hook)
        {
            hooks.Add(hook);
            chain = null;
        }

        public static void Remove(THook hook)
        {
            hooks.Remove(hook);
            chain = null;
        }

        /// <summary>
        /// The delegate to call: the body wrapped by every hook. The body must be a static lambda,
        /// so one chain serves every instance.
        /// </summary>
        public static TOrig Get(TOrig body)
        {
            if (chain == null || chainBody != body)
            {
                TOrig next = body;
                foreach (var hook in hooks)
                    next = Wrap(hook, next);
                chainBody = body;
                chain = next;
            }
            return chain;
        }

        private static TOrig Wrap(THook hook, TOrig next)
        {
            var parameters = typeof(TOrig).GetMethod("Invoke").GetParameters()
                .Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var call = Expression.Invoke(Expression.Constant(hook),
                new Expression[] { Expression.Constant(next) }.Concat(parameters));
            return Expression.Lambda<TOrig>(call, parameters).Compile();
        }
    }

    /// <summary>
    /// Hooks made from a method to a static method taking (orig, self): kept per hooked method;
    /// the stand-in's hooked getters run them through <see cref="Run{T}"/>.
    /// </summary>
    public class Hook
    {
        private static readonly Dictionary<MethodBase, List<MethodInfo>> targets = new();

        public Hook(MethodBase from, MethodInfo to)
        {
            if (!targets.TryGetValue(from, out var list))
                targets[from] = list = new List<MethodInfo>();
            list.Add(to);
        }

        /// <summary>
        /// Runs a hooked instance getter: the target added last runs first, its orig runs the next.
        /// </summary>
        public static T Run<TSelf, T>(MethodBase from, TSelf self, Func<TSelf, T> body)
        {
            Func<TSelf, T> next = body;
            if (targets.TryGetValue(from, out var list))
                foreach (var to in list)
                {
                    var inner = next;
                    next = s => (T)to.Invoke(null, new object[] { inner, s });
                }
            return next(self);
        }
    }
}
