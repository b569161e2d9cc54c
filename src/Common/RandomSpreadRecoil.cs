/*
 * A recoil asset that returns a random yaw and pitch on every call, each drawn uniformly within
 * ±maxYaw and ±maxPitch.
 */
using UnityEngine;

namespace Common
{
    [CreateAssetMenu(menuName = "Recoil/Random Spread")]
    public class RandomSpreadRecoil : RecoilSystem
    {
        [SerializeField] float maxYaw = 2f;
        [SerializeField] float maxPitch = 1f;

        public override Vector2 GetRecoil()
        {
            float yaw   = Random.Range(-maxYaw, maxYaw);
            float pitch = Random.Range(-maxPitch, maxPitch);
            // x holds yaw and y holds pitch.
            return new Vector2(yaw, pitch);
        }
    }
}
