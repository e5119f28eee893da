// Stand-in for Unity's Camera: Camera.main by tag and the conversions between world, viewport and screen
// points (orthographic and perspective), from the camera's transform; it renders nothing.
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public float depth;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;

        // The first enabled camera on an active object tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Camera cam in Object.FindObjectsOfType<Camera>())
                    if (cam.enabled && cam.CompareTag("MainCamera")) return cam;
                return null;
            }
        }

        public float aspect { get { return Screen.width * rect.width / (Screen.height * rect.height); } }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            // Camera space: x right, y up, z the distance along the camera's forward.
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = orthographic ? orthographicSize : p.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfWidth = halfHeight * aspect;
            return new Vector3((p.x / halfWidth + 1f) * 0.5f, (p.y / halfHeight + 1f) * 0.5f, p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = orthographic ? orthographicSize : position.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfWidth = halfHeight * aspect;
            Vector3 p = new Vector3((position.x * 2f - 1f) * halfWidth, (position.y * 2f - 1f) * halfHeight, position.z);
            return transform.position + transform.rotation * p;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3((rect.x + v.x * rect.width) * Screen.width, (rect.y + v.y * rect.height) * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewport(position));
        }

        // The ray starts on the near plane under the screen point.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 v = ScreenToViewport(position);
            Vector3 origin = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, direction);
        }

        private Vector3 ScreenToViewport(Vector3 position)
        {
            return new Vector3((position.x / Screen.width - rect.x) / rect.width, (position.y / Screen.height - rect.y) / rect.height, position.z);
        }
    }
}
