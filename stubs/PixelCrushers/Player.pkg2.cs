// Stand-in host part for the Dialogue System: clears its static state (running conversation, Lua, variables, language, pause).
namespace StandIn
{
	public static partial class Player
	{
		static partial void ResetPkg2()
		{
			PixelCrushers.DialogueSystem.DialogueManager.ResetStatics();
			PixelCrushers.DialogueSystem.Lua.ResetStatics();
		}
	}
}
