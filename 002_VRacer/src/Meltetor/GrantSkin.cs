/*
 * Component that holds a SKU string and a list of integer entries to grant.
 */
using UnityEngine;

namespace Meltetor
{
    public class GrantSkin : JMonoBehaviour
    {
        public string sku;
        public System.Collections.Generic.List<int> toGrant;
    }
}
