// Stand-in for UnityEngine.InputSystem.InputControlScheme (Input System package), written for this
// project: plain, a named group of bindings.
namespace UnityEngine.InputSystem
{
    public struct InputControlScheme
    {
        public string name { get; private set; }
        public string bindingGroup { get; private set; }

        public InputControlScheme(string name, string bindingGroup = null)
        {
            this.name = name;
            this.bindingGroup = bindingGroup ?? name;
        }
    }
}
