// Stand-in for the OilPaint camera image effect: holds the setting the game writes; nothing is drawn.
using UnityEngine;

namespace OilPaint
{
    public class OilPaint : MonoBehaviour
    {
        public int customStrength;
    }
}
