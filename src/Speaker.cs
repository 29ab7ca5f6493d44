using UnityEngine;

// The sentence shown above a character, at localOffset from it.
public class Speaker : MonoBehaviour
{
    public Vector3 localOffset;
    public string sentence;
    public Color color = Color.white;

    public void ReplaceSentence(string text, Color c)
    {
        sentence = text;
        color = c;
        Debug.Log(name + ": " + text);
    }
}
