using UnityEngine;

//indicates that this monobehaviour is a loader (dependents may need)
public interface ILoader  
{
	/// <summary>
	/// Implemented by MonoBehaviours that load content. The bool result is defined by each
	/// implementer.
	/// </summary>
	bool Refresh();
}
