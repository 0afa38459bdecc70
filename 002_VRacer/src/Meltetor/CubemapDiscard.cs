/*
 * Tags a subtree whose mesh renderers RenderToCubemap leaves out once the performance level is not
 * below excludeAt.
 */
using Meltetor;

namespace Meltetor
{
    public class CubemapDiscard : JMonoBehaviour
    {
        public PerformanceManager.PerformanceLevel excludeAt;

    }
}
