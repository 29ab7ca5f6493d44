/*
 * SetCured raises the cured flag and logs the object's name.
 */
using UnityEngine;

public class BlackWater : MonoBehaviour
{
    public bool cured;

    public void SetCured()
    {
        cured = true;
        Debug.Log(name + " cured");
    }
}
