/*
 * Tests EventManager, which keys listeners by an integer id and a delegate signature. Broadcast
 * calls matching listeners, a one-shot listener is dropped after its first call, and mismatched
 * types throw.
 */
using System;
using Xunit;

public class EventManagerTests
{
	[Fact]
	public void BroadcastReachesTypedListenersUntilRemoved()
	{
		var events = new EventManager();
		string got = null;
		int sum = 0;
		Action<string, int> handler = (s, n) => { got = s; sum += n; };
		events.AddListener(3, handler);
		events.Broadcast(3, "go", 2);
		Assert.Equal("go", got);
		Assert.Equal(2, sum);
		events.RemoveListener(3, handler);
		events.Broadcast(3, "again", 5);
		Assert.Equal(2, sum);
	}

	[Fact]
	public void OneShotListenerRunsOnce()
	{
		var events = new EventManager();
		int calls = 0;
		events.AddListener(1, () => calls++, true);
		events.Broadcast(1);
		events.Broadcast(1);
		Assert.Equal(1, calls);
	}

	[Fact]
	public void WrongTypesThrow()
	{
		var events = new EventManager();
		events.AddListener<float>(2, f => { });
		// Id 2 holds a float listener, so an int broadcast or an int listener add or remove is
		// expected to throw.
		Assert.Throws<BroadcastException>(() => events.Broadcast(2, 1));
		Assert.Throws<ListenerException>(() => events.AddListener<int>(2, i => { }));
		Assert.Throws<ListenerException>(() => events.RemoveListener<int>(2, i => { }));
	}
}
