// Stand-in for Unity Standard Assets image effects (Bloom, SunShafts, ColorCorrectionCurves):
// camera components holding the settings the game writes; nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Bloom : MonoBehaviour
    {
        public float bloomIntensity = 0.5f;
        public float bloomThreshold = 0.5f;
    }

    public class SunShafts : MonoBehaviour
    {
        public Transform sunTransform;
        public float sunShaftIntensity = 1.15f;
        public float sunShaftBlurRadius = 2.5f;
        public Color sunColor = Color.white;
    }

    public class ColorCorrectionCurves : MonoBehaviour
    {
        public float saturation = 1;
    }
}
