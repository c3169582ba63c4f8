// Stand-in for Standard Assets' camera blur (UnityStandardAssets.ImageEffects.BlurOptimized): it
// keeps its settings and draws nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class BlurOptimized : MonoBehaviour
    {
        public int downsample = 1;
        public float blurSize = 3.0f;
    }
}
