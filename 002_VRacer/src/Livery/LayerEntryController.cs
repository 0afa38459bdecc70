using UnityEngine;

namespace Livery
{
    /// <summary>
    /// Base of the rows of the layer panel's two lists, the layers (DecalLayerController) and the
    /// decals of the selected layer (DecalController). Each row is built from a template by
    /// DecalEditorLayerController and mirrors one item of the edited composition.
    /// </summary>
    public class LayerEntryController : MonoBehaviour
    {
    }
}
