// Stand-in for Dynamic Bone, the bone-physics component: holds the update rate the game writes;
// no bone is simulated.
using UnityEngine;

public class DynamicBone : MonoBehaviour
{
    public float m_UpdateRate = 60;
}
