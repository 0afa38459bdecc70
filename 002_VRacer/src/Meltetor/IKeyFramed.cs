/*
 * An object animated by film keyframes: it interpolates between two keyframes of a shot by a lerp
 * factor and signals changes.
 */
using System;
using UnityEngine;

namespace Meltetor {
	public interface IKeyFramed {
		event Action OnChanged;
		int Type { get; }
		object CurrentValue { get; }
		void SendInput (bool state);

		void Interpolate (VShot shot, VKeyFrame k1, VKeyFrame k2, float lerp);
	}
}
