using UnityEngine;

/// <summary>
/// The menu state, the always-shown info line and the screen fade. Nothing is drawn here.
/// </summary>
public class UIManager : MonoBehaviour
{
    static UIManager uiManager = null;

    public enum MenuState
    {
        Closed,
        MainMenu,
        GameOver,
        InGameMenu,
        Controls
    }

    public MenuState menuState = MenuState.Closed;
    public string alwaysInfo = string.Empty;
    public Color fadeColor = Color.black;
    public float fadeAlpha = 0f;

    public static UIManager Get()
    {
        if (uiManager == null)
        {
            uiManager = new GameObject("uiManager").AddComponent<UIManager>();
        }
        return uiManager;
    }

    public void MainMenu()
    {
        menuState = MenuState.MainMenu;
    }

    public void GameOverMenu()
    {
        menuState = MenuState.GameOver;
    }

    public void InGameMenu()
    {
        menuState = MenuState.InGameMenu;
        GameManager.SetMenuGameState();
    }

    // From the in-game menu, Back returns to play and from the controls menu to the in-game menu
    // that holds it; the other menus have nothing before them.
    public void Back()
    {
        if (menuState == MenuState.InGameMenu)
        {
            menuState = MenuState.Closed;
            GameManager.SetPlayGameState();
        }
        else if (menuState == MenuState.Controls)
        {
            menuState = MenuState.InGameMenu;
        }
    }

    public void CloseAllMenus()
    {
        menuState = MenuState.Closed;
    }

    public MenuState GetMenuState()
    {
        return menuState;
    }

    public void SetAlwaysInfo(string text)
    {
        alwaysInfo = text;
    }

    public float GetFadeAlpha()
    {
        return fadeAlpha;
    }

    public bool IsCutSceneHelpVisible()
    {
        return CutSceneManager.Get().IsPlaying();
    }
}
