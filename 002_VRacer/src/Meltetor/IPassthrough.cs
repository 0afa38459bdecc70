/*
 * Declares passthrough state flags, an Activate call and an event carrying a bool.
 */
using System;

namespace Meltetor
{
	public interface IPassthrough
	{
		bool PassthroughEnabled { get; }
		bool PassthroughWanted { get; set; }

		void Activate(bool state);
		event Action<bool> OnActivate;
	}
}
