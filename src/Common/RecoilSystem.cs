/*
 * Base asset type for recoil providers; each GetRecoil call returns a yaw/pitch kick.
 */
using UnityEngine;

namespace Common
{
    public abstract class RecoilSystem : ScriptableObject
    {
        public abstract Vector2 GetRecoil();
    }
}
