/*
 * Boots the game once and checks the state it settles in: play mode in the first level, the master
 * object in its own scene as parent of the game, day and story managers, preference defaults
 * written, player and camera references filled, and the localized under-development notice added
 * to the always-shown info.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests
{
    [Fact]
    public void BootReachesPlayInTheFirstLevel()
    {
        MasterManager master = Game.Boot();

        Assert.Equal(GameManager.GameState.Play, GameManager.GetGameState());
        Assert.Equal(MasterManager.firstLevel, SceneManager.GetActiveScene().name);
        Assert.Equal("masterScene", master.gameObject.scene.name);
        Assert.Same(master.transform, GameManager.Get().transform.parent);
        Assert.Same(master.transform, DayManager.Get().transform.parent);
        Assert.Same(master.transform, StoryManager.Get().transform.parent);
        Assert.Equal(-5f, PlayerPrefs.GetFloat("MasterMusicVolume"));
        Assert.Equal(1, PlayerPrefs.GetInt("Language"));
        Assert.Same(GameObject.FindGameObjectWithTag("Player"), MasterManager.player);
        Assert.NotNull(MasterManager.playerControl);
        Assert.Same(Camera.main.gameObject, MasterManager.mainCamera);
        // The leading newline makes the notice the last line of alwaysInfo, and the next assert
        // rules out GetLine just handing back its key.
        Assert.EndsWith("\n" + master.globalLocalization.GetLine("gameUnderDev"), UIManager.Get().alwaysInfo);
        Assert.NotEqual("gameUnderDev", master.globalLocalization.GetLine("gameUnderDev"));
    }
}
