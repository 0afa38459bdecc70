/*
 * Empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;
using Meltetor.UI;
using TMPro;
using DG.Tweening;
using System.IO.Compression;
using VRacer.Server;
using VRacer.UI.View;

namespace VRacer.UI.View {
    public class UILiveryImportExport : MonoBehaviour {
    }
}
