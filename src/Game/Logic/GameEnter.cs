/*
 * Keeps its object across scene loads, activates GameContext with itself, then ticks GameContext
 * each frame.
 */
using UnityEngine;

namespace Game.Logic
{
	/// <summary>
	/// 启动入口：挂在开始场景的主摄像机上，跨场景保留。
	/// </summary>
	public class GameEnter : MonoBehaviour
	{
		void Start()
		{
			DontDestroyOnLoad(gameObject);
			GameContext.GetInstance().Activate(this);
		}

		void Update()
		{
			GameContext.GetInstance().Tick();
		}
	}
}
