/*
 * Keeps its GameObject alive across scene loads and forwards Start, FixedUpdate and Update to the
 * matching functions of the Lua table GameLuaStart.
 */
using UnityEngine;

namespace Game.Logic
{
    public class GameStart : MonoBehaviour
    {
        private LuaTableProxy gameStart = null;

        private void Start()
        {
            DontDestroyOnLoad(gameObject);

            gameStart = new LuaTableProxy("GameLuaStart");
            gameStart.CallMethod("Start");
        }

        void FixedUpdate()
        {
            gameStart.CallMethod("FixedUpdate");
        }

        void Update()
        {
            gameStart.CallMethod("Update");
        }
    }
}
