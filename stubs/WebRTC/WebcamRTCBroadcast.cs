// Stand-in for the voice plug-in's WebcamRTCBroadcast, a device: it logs what it would broadcast
// or receive. The sender makes its address before its first yield.
using System;
using System.Collections;
using UnityEngine;

public class WebcamRTCBroadcast : MonoBehaviour
{
    public string sAddress;
    public bool uSender;

    public IEnumerator InitExample()
    {
        if (uSender)
        {
            sAddress = "voice-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Debug.Log("Voice: broadcasting the microphone at " + sAddress);
        }
        else
        {
            Debug.Log("Voice: receiving from " + sAddress);
        }
        yield return null;
    }
}
