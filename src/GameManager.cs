/*
 * Holds the global game state and in-game state in one lazily created singleton. Every static
 * accessor goes through Get, so reading or setting a state creates the gameManager object if none
 * exists. A new manager starts in Loading with Gameplay.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    static GameManager gameManager = null;

    public enum GameState
    {
        Loading,
        Play,
        Menu
    }

    // Normal and Gameplay are the same state under two names.
    public enum InGameState
    {
        Gameplay,
        Normal = Gameplay,
        /// <summary>
        /// LinkMenu counts on from Normal, so it is 1 and the later states are 2 to 4, while
        /// Gameplay and Normal are both 0.
        /// </summary>
        LinkMenu,
        Cutscene,
        FluteMenu,
        WeaponMenu
    }

    public GameState gameState = GameState.Loading;
    public InGameState inGameState = InGameState.Gameplay;

    public static GameManager Get()
    {
        if (gameManager == null)
        {
            gameManager = new GameObject("gameManager").AddComponent<GameManager>();
        }
        return gameManager;
    }

    public static GameState GetGameState()
    {
        return Get().gameState;
    }

    public static InGameState GetInGameState()
    {
        return Get().inGameState;
    }

    public static void SetMenuGameState()
    {
        Get().gameState = GameState.Menu;
    }

    public static void SetLoadingGameState()
    {
        Get().gameState = GameState.Loading;
    }

    public static void SetPlayGameState()
    {
        Get().gameState = GameState.Play;
    }

    public static void SetInGameState(InGameState state)
    {
        Get().inGameState = state;
    }
}
