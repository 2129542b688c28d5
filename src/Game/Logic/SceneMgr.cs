/*
 * Declares SceneMgr with no members, so it holds and does nothing.
 */
namespace Game.Logic
{
	public class SceneMgr
	{
	}
}
