/*
 * Marks an object as a barrier; the component holds no logic.
 */
using UnityEngine;

namespace KrutoiPovorot
{
    [DisallowMultipleComponent]
    [AddComponentMenu("Krutoi Povorot/Race Barrier (real wall)")]
    public sealed class RaceBarrier : MonoBehaviour
    {
    }
}
