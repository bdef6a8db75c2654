// Stand-in for the Unity engine: Camera (real perspective projection, view matrix and point/ray conversions;
// rendering draws nothing), CameraClearFlags and GeometryUtility (frustum planes).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> s_All = new List<Camera>();

        float m_FieldOfView = 60f;
        float m_NearClipPlane = 0.3f;
        float m_FarClipPlane = 1000f;
        float m_Aspect;
        bool m_AspectSet;
        Matrix4x4 m_Projection, m_WorldToCamera;
        bool m_ProjectionSet, m_WorldToCameraSet;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in s_All)
                    if (c.isActiveAndEnabled && c.gameObject.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        internal override void OnEngineAttach()
        {
            base.OnEngineAttach();
            s_All.Add(this);
        }

        internal override void OnEngineDetach()
        {
            s_All.Remove(this);
            base.OnEngineDetach();
        }

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
        public float farClipPlane { get => m_FarClipPlane; set => m_FarClipPlane = value; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>Width over height of the target (texture or screen) unless set.</summary>
        public float aspect
        {
            get => m_AspectSet ? m_Aspect : pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;
            set { m_Aspect = value; m_AspectSet = true; }
        }

        public Matrix4x4 projectionMatrix
        {
            get => m_ProjectionSet ? m_Projection : Matrix4x4.Perspective(m_FieldOfView, aspect, m_NearClipPlane, m_FarClipPlane);
            set { m_Projection = value; m_ProjectionSet = true; }
        }

        /// <summary>World to camera space: OpenGL convention, the camera looking down its -Z.</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                if (m_WorldToCameraSet) return m_WorldToCamera;
                Vector3 p = transform.position;
                Quaternion q = transform.rotation;
                Vector3 r = q * Vector3.right, u = q * Vector3.up, f = q * Vector3.forward;
                var m = Matrix4x4.identity;
                m.m00 = r.x; m.m01 = r.y; m.m02 = r.z; m.m03 = -Vector3.Dot(r, p);
                m.m10 = u.x; m.m11 = u.y; m.m12 = u.z; m.m13 = -Vector3.Dot(u, p);
                m.m20 = -f.x; m.m21 = -f.y; m.m22 = -f.z; m.m23 = Vector3.Dot(f, p);
                return m;
            }
            set { m_WorldToCamera = value; m_WorldToCameraSet = true; }
        }

        /// <summary>x, y in 0..1 across the view; z = distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(v.x, v.y, v.z, 1f);
            if (Math.Abs(clip.w) < 1e-20f) return new Vector3(0.5f, 0.5f, -v.z);
            return new Vector3((clip.x / clip.w + 1f) * 0.5f, (clip.y / clip.w + 1f) * 0.5f, -v.z);
        }

        /// <summary>The ray from the near plane through the viewport point (z ignored).</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            float x = position.x * 2f - 1f, y = position.y * 2f - 1f;
            if (!m_ProjectionSet && !m_WorldToCameraSet)
            {
                float tan = Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
                Vector3 dir = transform.rotation * new Vector3(x * tan * aspect, y * tan, 1f);
                return new Ray(transform.position + dir * m_NearClipPlane, dir);
            }
            Matrix4x4 inverse = (projectionMatrix * worldToCameraMatrix).inverse;
            Vector3 near = inverse.MultiplyPoint(new Vector3(x, y, -1f)), mid = inverse.MultiplyPoint(new Vector3(x, y, 0f));
            return new Ray(near, mid - near);
        }

        public Ray ScreenPointToRay(Vector3 position) =>
            ViewportPointToRay(new Vector3(position.x / Math.Max(pixelWidth, 1), position.y / Math.Max(pixelHeight, 1), position.z));

        /// <summary>The projection with its near plane replaced by clipPlane (camera space), Lengyel's oblique frustum.</summary>
        public Matrix4x4 CalculateObliqueMatrix(Vector4 clipPlane)
        {
            Matrix4x4 projection = projectionMatrix;
            Vector4 q = projection.inverse * new Vector4(Math.Sign(clipPlane.x), Math.Sign(clipPlane.y), 1f, 1f);
            float dot = clipPlane.x * q.x + clipPlane.y * q.y + clipPlane.z * q.z + clipPlane.w * q.w;
            float s = 2f / dot;
            projection[2, 0] = clipPlane.x * s - projection[3, 0];
            projection[2, 1] = clipPlane.y * s - projection[3, 1];
            projection[2, 2] = clipPlane.z * s - projection[3, 2];
            projection[2, 3] = clipPlane.w * s - projection[3, 3];
            return projection;
        }

        /// <summary>Copies the other camera's settings, enabled state, transform pose and layer.</summary>
        public void CopyFrom(Camera other)
        {
            m_FieldOfView = other.m_FieldOfView;
            m_NearClipPlane = other.m_NearClipPlane;
            m_FarClipPlane = other.m_FarClipPlane;
            m_Aspect = other.m_Aspect;
            m_AspectSet = other.m_AspectSet;
            m_Projection = other.m_Projection;
            m_ProjectionSet = other.m_ProjectionSet;
            m_WorldToCamera = other.m_WorldToCamera;
            m_WorldToCameraSet = other.m_WorldToCameraSet;
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            cullingMask = other.cullingMask;
            targetTexture = other.targetTexture;
            allowHDR = other.allowHDR;
            allowMSAA = other.allowMSAA;
            useOcclusionCulling = other.useOcclusionCulling;
            enabled = other.enabled;
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
            gameObject.layer = other.gameObject.layer;
        }

        /// <summary>Nothing is drawn.</summary>
        public void Render() { }
    }

    public static class GeometryUtility
    {
        /// <summary>Left, right, bottom, top, near, far; normals point into the frustum.</summary>
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
        {
            if (planes == null) throw new ArgumentNullException(nameof(planes));
            if (planes.Length != 6) throw new ArgumentException("Planes array must be of length 6.", nameof(planes));
            Matrix4x4 m = camera.projectionMatrix * camera.worldToCameraMatrix;
            for (int i = 0; i < 6; i++)
            {
                int row = i / 2;
                float sign = i % 2 == 0 ? 1f : -1f;
                var n = new Vector3(m[3, 0] + sign * m[row, 0], m[3, 1] + sign * m[row, 1], m[3, 2] + sign * m[row, 2]);
                float d = m[3, 3] + sign * m[row, 3];
                float length = n.magnitude;
                planes[i] = length > 1e-20f ? new Plane(n / length, d / length) : new Plane(Vector3.up, 0f);
            }
        }

        /// <summary>False when the box lies wholly behind any plane.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (var plane in planes)
            {
                Vector3 n = plane.normal;
                Vector3 far = new Vector3(c.x + (n.x >= 0f ? e.x : -e.x), c.y + (n.y >= 0f ? e.y : -e.y), c.z + (n.z >= 0f ? e.z : -e.z));
                if (Vector3.Dot(n, far) + plane.distance < 0f) return false;
            }
            return true;
        }
    }
}
