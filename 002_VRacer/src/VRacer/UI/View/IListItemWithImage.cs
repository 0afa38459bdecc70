/*
 * Declares one parameterless Process method for list items that carry an image.
 */
namespace VRacer.UI.View
{
	public interface IListItemWithImage
	{
		void Process();
	}
}
