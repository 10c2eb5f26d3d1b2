/*
 * Shakes a Cinemachine virtual camera by setting the Perlin noise gains, waiting, and zeroing the
 * amplitude, and it converts world points to screen points through this object's camera.
 */
using Cinemachine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorriRo
{
    public class ScreenShake : MonoBehaviour
    {
        // simple thing to help grab script component
        private Camera myCam;

        /// <summary>
        /// Fetches the Camera on first use and reuses it afterwards.
        /// </summary>
        public Vector3 WorldToScreenSpace(Vector3 pos)
        {
            if (myCam == null)
            {
                myCam = GetComponent<Camera>();
            }

            return myCam.WorldToScreenPoint(pos);
        }

        public void ForceStop()
        {
            // Only shakes started on this component are stopped. Those that PlayerMovement starts
            // run on PlayerMovement.
            StopAllCoroutines();
            StartCoroutine(ShakeVirtualCam(GameObject.FindGameObjectWithTag("CamShake").GetComponent<CinemachineVirtualCamera>(), 0, 0, 0));
        }

        public IEnumerator ShakeVirtualCam(CinemachineVirtualCamera vCam, float amp, float freq, float duration)
        {
            var noise = vCam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            noise.m_AmplitudeGain = amp;
            noise.m_FrequencyGain = freq;

            // Only the amplitude is reset after the wait, so the frequency keeps its last value.
            yield return new WaitForSeconds(duration);
            noise.m_AmplitudeGain = 0;
        }
    }
}
