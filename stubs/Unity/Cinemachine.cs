// Stand-in of Cinemachine (not the package itself), written for this project's scripts: plain camera holders.
// No camera is moved or shaken.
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
    /// creating it on the first request (so a host need not add the noise stage).</summary>
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        List<CinemachineComponentBase> stages = new List<CinemachineComponentBase>();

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
