/*
 * Gizmo that adds nothing to BaseGizmo, so its hooks do nothing.
 */
using System;

[Serializable]
public class GeometrySnapMoveGizmo : BaseGizmo
{
}
