using UnityEngine;

namespace Game.Logic
{
	public class GameEnter : MonoBehaviour
	{
	}
}
