// Stand-in for UnityEngine.SubsystemManager and UnityEngine.ISubsystem (Unity engine), written for
// this project: lists the subsystem instances that exist; there are none unless the host made some
// (EngineHost.XRDevicePresent registers an XR display).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public interface ISubsystem
    {
    }

    public static class SubsystemManager
    {
        private static readonly List<ISubsystem> s_Instances = new List<ISubsystem>();

        public static void GetInstances<T>(List<T> instances) where T : ISubsystem
        {
            GetSubsystems(instances);
        }

        public static void GetSubsystems<T>(List<T> subsystems) where T : ISubsystem
        {
            if (subsystems == null) throw new ArgumentNullException("subsystems");
            subsystems.Clear();
            foreach (ISubsystem s in s_Instances)
            {
                if (s is T) subsystems.Add((T)s);
            }
        }

        internal static void Register(ISubsystem subsystem)
        {
            if (!s_Instances.Contains(subsystem)) s_Instances.Add(subsystem);
        }

        internal static void Unregister(ISubsystem subsystem)
        {
            s_Instances.Remove(subsystem);
        }
    }
}
