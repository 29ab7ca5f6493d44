using UnityEngine;

// The player's character: the state other scripts read from it.
public class MainCharacterControl : MonoBehaviour
{
    // Enemies cannot see an invisible player.
    public bool invisible;
    public bool crouching;
    public Transform leftHandTransform;
    // What the player stands on, if it moves (null on still ground).
    public Transform activePlatform;

    public bool IsCrouching()
    {
        return crouching;
    }

    public Transform GetActivePlatform()
    {
        return activePlatform;
    }

    public CharacterController GetCharacterController()
    {
        return GetComponent<CharacterController>();
    }

    public void SetPosition(string frameName)
    {
        Utils.MoveAtFrame(gameObject, frameName);
    }
}
