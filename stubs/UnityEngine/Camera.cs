// Stand-in for Unity's Camera: projects world points to screen pixels (origin at the bottom left) and back,
// perspective or orthographic, looking along its transform's forward axis.
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        // Pixels per world unit at distance 1 (perspective) or at any distance (orthographic).
        private float Focal => orthographic
            ? pixelHeight / 2f / Math.Max(1e-6f, orthographicSize)
            : pixelHeight / 2f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float f = Focal;
            if (orthographic)
                return new Vector3(local.x * f + pixelWidth / 2f, local.y * f + pixelHeight / 2f, local.z);
            float d = Math.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
            return new Vector3(local.x / d * f + pixelWidth / 2f, local.y / d * f + pixelHeight / 2f, local.z);
        }

        // position.z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float f = Focal;
            float x = (position.x - pixelWidth / 2f) / f;
            float y = (position.y - pixelHeight / 2f) / f;
            Vector3 local = orthographic ? new Vector3(x, y, position.z) : new Vector3(x * position.z, y * position.z, position.z);
            return transform.position + transform.rotation * local;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            if (orthographic)
            {
                Vector3 start = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
                return new Ray(start, transform.forward);
            }
            Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, 1f));
            return new Ray(transform.position, far - transform.position);
        }
    }
}
