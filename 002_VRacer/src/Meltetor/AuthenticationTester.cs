/*
 * A MonoBehaviour component that holds a list of URLs, an on-screen text label and two identifier
 * fields, with no methods of its own.
 */
using System.Net.WebSockets;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

namespace Meltetor
{
    public class AuthenticationTester : JMonoBehaviour
    {

        public string[] urls = new[]{
            "https://www.lemonde.fr",
            "https://identity.tool.unity3d.com",
        };

        public TextMeshProUGUI label;

        string _oculusID;
        ulong _ID;
    }
}
