// Stand-in for Photon.Pun.ServerSettings (Photon PUN 2, by Exit Games), written for this project:
// plain, the asset a build's settings point at; the in-process server needs no settings.
using UnityEngine;

namespace Photon.Pun
{
    public class ServerSettings : ScriptableObject
    {
    }
}
