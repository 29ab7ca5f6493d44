using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class StoryManager : MonoBehaviour
{
    static StoryManager storyManager = null;

    public static StoryManager Get()
    {
        if (storyManager == null)
        {
            storyManager = new GameObject("storyManager").AddComponent<StoryManager>();
        }
        return storyManager;
    }

    /// <summary>
    /// Replaces the current save with a new game's.
    /// </summary>
    public void InitPlayerData()
    {
        SavedGame savedGame = new SavedGame();
        savedGame.hero.money = 0;
        savedGame.hero.climbForceMax = 1f;
        savedGame.hero.climbForce = savedGame.hero.climbForceMax;
        savedGame.hero.items[(int)ItemName.Grapple].range = 10f;
        SavedGame.Set(savedGame);
    }

    /// <summary>
    /// Runs as a coroutine, so the scene is loaded on a later frame than the call. enterPlay puts
    /// the game in Play once loaded; showGameHUD says whether the HUD shows afterwards.
    /// </summary>
    public void LoadLevel(string level, System.Action onLoaded, bool enterPlay, bool showGameHUD, Color fadeColor, float fadeTime)
    {
        StartCoroutine(LoadLevelCoroutine(level, onLoaded, enterPlay, showGameHUD, fadeColor, fadeTime));
    }

    IEnumerator LoadLevelCoroutine(string level, System.Action onLoaded, bool enterPlay, bool showGameHUD, Color fadeColor, float fadeTime)
    {
        Debug.Log("Load level " + level);
        GameManager.SetLoadingGameState();
        UIManager.Get().fadeColor = fadeColor;
        yield return Fade(1f, fadeTime);

        SceneManager.LoadScene(level);
        yield return null;

        MasterManager.Get().UpdatePlayerLinks();
        if (enterPlay)
        {
            GameManager.SetPlayGameState();
            UIManager.Get().CloseAllMenus();
        }
        MasterManager.Get().hideGameHUD = !showGameHUD;

        yield return Fade(0f, fadeTime);

        if (onLoaded != null)
        {
            onLoaded();
        }
    }

    // Fades on unscaled time, so a paused or slowed game still fades at its pace.
    IEnumerator Fade(float targetAlpha, float fadeTime)
    {
        UIManager ui = UIManager.Get();
        float startAlpha = ui.fadeAlpha;
        float elapsed = 0f;
        while (elapsed < fadeTime)
        {
            elapsed += Time.unscaledDeltaTime;
            ui.fadeAlpha = Mathf.Lerp(startAlpha, targetAlpha, elapsed / fadeTime);
            yield return null;
        }
        ui.fadeAlpha = targetAlpha;
    }
}
