using UnityEngine;
using Meltetor.UI;
using TMPro;
using DG.Tweening;
using System.IO.Compression;
using Meltetor.Sharing;
using VRacer.Server;
using VRacer.UI.View;
using BriderioTools;
using VRacer.Service;
using SFB;
using Meltetor.Client;

namespace VRacer.UI.View {
    /// <summary>
    /// This class has no members.
    /// </summary>
    public class UILiveryImportExport : MonoBehaviour {
    }
}
