/*
 * Shared base for the property binders: it relabels the bound control and resolves a
 * PropertyController from a field name.
 */
using System.Reflection;
using UnityEngine;

namespace Meltetor.UI
{
    public class UIBinder : JMonoBehaviour
    {
        public void RefreshLocalization(string label)
        {
            // A null label leaves the existing text; a disabled LocalizedText is left alone too.
            if (label != null)
            {
                LocalizedText go = GetComponentInChildren<LocalizedText>();
                if (go != null && go.enabled)
                {
                    go.key = label;
                    go.Process();
                }
            }
        }

        protected static object GetPropertyControllerFromField(object o, string fieldName)
        {
            // GetFields() sees only public fields, matched by exact, case-sensitive name; a
            // missing field logs an error and yields null.
            FieldInfo[] infos = o.GetType().GetFields();
            FieldInfo info = null;
            foreach (FieldInfo fieldInfo in infos)
            {
                if (fieldInfo.Name == fieldName)
                {
                    info = fieldInfo;
                }
            }
            if (info == null)
            {
                Debug.LogError("PropertyController field not found: " + fieldName);
                return null;
            }
            return info.GetValue(o);
        }
    }
}
