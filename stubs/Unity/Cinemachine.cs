// Stand-in of Cinemachine (not the package itself), written for this project's scripts: camera holders; after
// LateUpdate the main camera takes the pose of the live virtual camera, which keeps its offset to its Follow target.
// No camera is shaken.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    /// <summary>A pipeline stage of a virtual camera.</summary>
    [Serializable]
    public abstract class CinemachineComponentBase { }

    /// <summary>Noise stage holder.</summary>
    [Serializable]
    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public float m_AmplitudeGain = 1f;
        public float m_FrequencyGain = 1f;
    }

    /// <summary>Virtual camera holder. GetCinemachineComponent&lt;T&gt;() returns the stage of type T the camera holds,
    /// creating it on the first request (so a host need not add the noise stage). Setting Follow keeps the camera's
    /// current offset to the target.</summary>
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        List<CinemachineComponentBase> stages = new List<CinemachineComponentBase>();
        Transform follow;
        Vector3 offset;

        public Transform Follow
        {
            get => follow;
            set { follow = value; if (value != null) offset = transform.position - value.position; }
        }

        /// <summary>After LateUpdate, as the engine's brain does: the first enabled virtual camera on an active object (the
        /// live one; the scripts keep one enabled) moves with its Follow target, and the main camera takes its pose.</summary>
        internal static void PlaceMainCamera()
        {
            var live = (CinemachineVirtualCamera)Engine.behaviours.Find(b => b is CinemachineVirtualCamera && b.isOn && !b.destroyed);
            var main = Camera.main;
            if (live == null || main == null) return;
            if (live.follow != null) live.transform.position = live.follow.position + live.offset;
            main.transform.position = live.transform.position;
            main.transform.rotation = live.transform.rotation;
        }

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            foreach (var s in stages) if (s is T t) return t;
            return AddCinemachineComponent<T>();
        }

        /// <summary>Replaces any stage of the same type.</summary>
        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            stages.RemoveAll(s => s is T);
            var created = (T)Activator.CreateInstance(typeof(T), true);
            stages.Add(created);
            return created;
        }
    }
}
