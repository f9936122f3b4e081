/// <summary>
/// An object whose debug parameters DEBUG can read to draw its overlay.
/// </summary>
public interface IDebugable
{
	DEBUG.DebugEntityParameters DebugParams { get; set; }
}
