// Stand-in for Cinemachine.LensSettings (Cinemachine 2), written for this project: the lens values a
// virtual camera hands to the output camera.
namespace Cinemachine
{
    [System.Serializable]
    public struct LensSettings
    {
        internal static LensSettings Default
        {
            get { return new LensSettings(40f, 10f, 0.1f, 5000f); }
        }

        public float FieldOfView;
        internal float OrthographicSize;
        public float NearClipPlane;
        public float FarClipPlane;

        private LensSettings(float verticalFOV, float orthographicSize, float nearClip, float farClip)
        {
            FieldOfView = verticalFOV;
            OrthographicSize = orthographicSize;
            NearClipPlane = nearClip;
            FarClipPlane = farClip;
        }
    }
}
