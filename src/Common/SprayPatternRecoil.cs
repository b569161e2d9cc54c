/*
 * A recoil asset that returns a fixed list of offsets in order and wraps back to the first after
 * the last. An empty list gives no recoil.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Common
{
    [CreateAssetMenuAttribute(menuName = "Recoil/Spray Pattern")]
    public class SprayPatternRecoil : RecoilSystem
    {
        [SerializeField] List<Vector2> pattern;
        /// <summary>
        /// Lives on the asset, so everything using the same asset shares one position.
        /// </summary>
        private int index = 0;

        public override Vector2 GetRecoil()
        {
            if (pattern.Count == 0)
                return Vector2.zero;

            Vector2 r = pattern[index];
            // With 3 entries, index cycles 0, 1, 2, 0.
            index = (index + 1) % pattern.Count;
            return r;
        }
    }
}
