// Stand-in for Rewired (Guavaman Enterprises), the input system: only the members the game calls.
// An InputManager component binds action names to keys; a Player's GetButtonDown(action) is true
// on the frame a key bound to that action goes down.
using UnityEngine;

namespace Rewired
{
    public class InputManager : MonoBehaviour
    {
        // Parallel arrays: keys[i] triggers actions[i]. An action may appear several times.
        public string[] actions = new string[0];
        public KeyCode[] keys = new KeyCode[0];

        public static InputManager current;

        void Awake()
        {
            current = this;
        }
    }

    public static class ReInput
    {
        public static PlayerHelper players { get; } = new PlayerHelper();

        public sealed class PlayerHelper
        {
            public Player GetPlayer(int playerId)
            {
                return new Player(playerId);
            }
        }
    }

    public class Player
    {
        public int id { get; private set; }

        public Player(int playerId)
        {
            id = playerId;
        }

        public bool GetButtonDown(string actionName)
        {
            InputManager manager = InputManager.current;
            if (manager == null)
            {
                return false;
            }
            int count = Mathf.Min(manager.actions.Length, manager.keys.Length);
            for (int i = 0; i < count; i++)
            {
                if (manager.actions[i] == actionName && Input.GetKeyDown(manager.keys[i]))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
