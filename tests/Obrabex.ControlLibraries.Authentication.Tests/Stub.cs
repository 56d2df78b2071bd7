/*
 * Builds interface fakes through remoting's RealProxy, where each call on the transparent proxy
 * arrives in Invoke as a message. Property setters write to a name-keyed bag, and getters read
 * from it when the name is present. Everything else, including getters for absent names, goes to
 * the caller's handler with the method name and arguments. When a dictionary is passed in, it
 * becomes the bag itself, so later changes to it are seen by the proxy.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

/// <summary>Hand-rolled interface fake: properties live in a bag, other calls go to a handler (name, args).</summary>
internal sealed class Stub<T> : RealProxy
{
    private readonly Dictionary<string, object> _props;
    private readonly Func<string, object[], object> _calls;

    private Stub(Dictionary<string, object> props, Func<string, object[], object> calls) : base(typeof(T))
    {
        _props = props ?? new Dictionary<string, object>();
        _calls = calls ?? ((n, a) => null);
    }

    public static T Of(Dictionary<string, object> props = null, Func<string, object[], object> calls = null) =>
        (T)new Stub<T>(props, calls).GetTransparentProxy();

    public override IMessage Invoke(IMessage msg)
    {
        var call = (IMethodCallMessage)msg;
        var name = call.MethodName;
        try
        {
            object ret;
            // set_X stores under X. get_X falls back to the handler, called with "get_X", when X
            // is absent.
            if (name.StartsWith("set_")) { _props[name.Substring(4)] = call.Args[0]; ret = null; }
            else if (name.StartsWith("get_") && _props.TryGetValue(name.Substring(4), out var v)) ret = v;
            else ret = _calls(name, call.Args);
            var type = ((MethodInfo)call.MethodBase).ReturnType;
            // A void method returns nothing, whatever the handler gave. A null for a value type
            // becomes that type's default, so the caller does not unbox a null.
            if (type == typeof(void)) ret = null;
            else if (ret == null && type.IsValueType) ret = Activator.CreateInstance(type);
            return new ReturnMessage(ret, null, 0, call.LogicalCallContext, call);
        }
        catch (Exception e)
        {
            // Exceptions from the handler are returned as the call's exception, so the caller sees
            // them thrown, such as the AuthenticationException from _issue.
            return new ReturnMessage(e, call);
        }
    }
}
