// Stand-in for Cinemachine.LensSettings (Cinemachine 2), written for this project: the lens values a
// virtual camera hands to the output camera.
namespace Cinemachine
{
    [System.Serializable]
    public struct LensSettings
    {
        public static LensSettings Default
        {
            get { return new LensSettings(40f, 10f, 0.1f, 5000f, 0f); }
        }

        public float FieldOfView;
        public float OrthographicSize;
        public float NearClipPlane;
        public float FarClipPlane;
        public float Dutch;

        public LensSettings(float verticalFOV, float orthographicSize, float nearClip, float farClip, float dutch)
        {
            FieldOfView = verticalFOV;
            OrthographicSize = orthographicSize;
            NearClipPlane = nearClip;
            FarClipPlane = farClip;
            Dutch = dutch;
        }
    }
}
