// Stand-in for CodeControl: the game only imports the namespace; this base message type makes it exist.
namespace CodeControl
{
	public abstract class Message
	{
	}
}
