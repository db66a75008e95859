/*
 * Checks the Lua wrapper for ScrollRectEvent: New with no arguments makes an event, __tostring
 * matches ToString, and an argument is refused. The assembly attribute runs all tests one at a
 * time, because Host keeps its lists and paths in static state.
 */
using LuaInterface;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LuaWrapTests
{
    [Fact]
    public void NewCreatesAnEventAndRefusesArguments()
    {
        LuaState L = new LuaState();
        UnityEngine_UI_ScrollRect_ScrollRectEventWrap.Register(L);
        // Assert.Single requires New to return exactly one value.
        object created = Assert.Single(L.Call("UnityEngine.UI.ScrollRect.ScrollRectEvent.New"));
        Assert.IsType<UnityEngine.UI.ScrollRect.ScrollRectEvent>(created);
        Assert.Equal(created.ToString(), L.Call("UnityEngine.UI.ScrollRect.ScrollRectEvent.__tostring", created)[0]);

        // Even a single number argument must raise a LuaException with the exact message below.
        LuaException e = Assert.Throws<LuaException>(() => L.Call("UnityEngine.UI.ScrollRect.ScrollRectEvent.New", 1.0));
        Assert.Equal("invalid arguments to ctor method: UnityEngine.UI.ScrollRect.ScrollRectEvent.New", e.Message);
    }
}
