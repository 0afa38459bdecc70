/*
 * On Awake, asks the service locator to find and register scene services.
 */
using UnityEngine;

public class JServicesLookUp : JMonoBehaviour
{

    void Awake()
    {
        JServices.LookUpServices();
    }
}
