using System;

namespace RootMotion
{
    using UnityEngine;

    // Axes and planes
    [Serializable] public enum Axis { X, Y, Z };
}
