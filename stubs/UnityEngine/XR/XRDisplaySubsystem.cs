// Stand-in for UnityEngine.XR.XRDisplaySubsystem (Unity engine), written for this project: the
// simulated headset's display; holds its settings and reports one render pass the size of the eye
// texture. It renders nothing.
namespace UnityEngine.XR
{
    public class XRDisplaySubsystem : ISubsystem
    {
        public enum FoveatedRenderingFlags
        {
            None = 0,
            GazeAllowed = 1
        }

        public struct XRRenderPass
        {
            public RenderTextureDescriptor renderTargetDesc;
        }

        public bool running { get; private set; }

        public float foveatedRenderingLevel { get; set; }

        public FoveatedRenderingFlags foveatedRenderingFlags { get; set; }

        internal void Start() { running = true; }

        internal void Stop() { running = false; }

        internal void Destroy()
        {
            running = false;
            SubsystemManager.Unregister(this);
        }

        public int GetRenderPassCount() { return running ? 1 : 0; }

        public void GetRenderPass(int renderPassIndex, out XRRenderPass renderPass)
        {
            renderPass = new XRRenderPass();
            renderPass.renderTargetDesc = new RenderTextureDescriptor(XRSettings.eyeTextureWidth, XRSettings.eyeTextureHeight);
        }

        /// <summary>No GPU here: there is no timing to report.</summary>
        public bool TryGetAppGPUTimeLastFrame(out float gpuTimeLastFrame)
        {
            gpuTimeLastFrame = 0f;
            return false;
        }
    }
}
