/*
 * Per-object offset for a health bar; when present, StatsUI uses it instead of its default.
 */
using UnityEngine;

namespace Common
{
    public class StatsOffset : MonoBehaviour
    {
        public Vector2 offset;
    }
}
