/*
 * Declares performance settings: resolution setters, a current level and two shader-switch
 * overloads, one for a transform root with a discard list and one for a single material.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Meltetor
{
	public interface IPerformanceManager
	{
		bool InGameFPS { get; set; }
		void SetShadowResolution(int value);
		void SetEyeResolution(float value);
		bool NoDynamicLights { get; }
		PerformanceManager.PerformanceLevel CurrentLevel { get; set; }
		void SwitchShaders(Transform root, List<Transform> discardList);
		void SwitchShaders(Material mat);
	}
}
