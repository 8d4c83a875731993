// Stand-in for Cinemachine (Unity.Cinemachine): not the real package; only what the game calls.
using System;
using UnityEngine;

namespace Unity.Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public float OrthographicSize;
        public static LensSettings Default => new LensSettings { OrthographicSize = 10f };
    }

    // While enabled it drives Camera.main each LateUpdate, as the camera brain would: the lens's
    // orthographic size, and, with Follow set, the position at the offset Follow had when it began.
    public class CinemachineCamera : MonoBehaviour
    {
        public LensSettings Lens = LensSettings.Default;
        public Transform Follow;
        private bool hasOffset;
        private Vector3 followOffset;

        private void LateUpdate()
        {
            Camera cam = Camera.main;
            if (cam == null) return;
            cam.orthographicSize = Lens.OrthographicSize;
            if (Follow == null) return;
            if (!hasOffset) { followOffset = cam.transform.position - Follow.position; hasOffset = true; }
            cam.transform.position = Follow.position + followOffset;
        }
    }
}
