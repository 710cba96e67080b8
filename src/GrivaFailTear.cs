/*
 * Passes OnFinish and InvertedWave calls on to the assigned GrivaFail.
 */
using UnityEngine;

public class GrivaFailTear : MonoBehaviour
{
    public GrivaFail grivaFail;
    public void OnFinish()
    {
        grivaFail.GrivaFailEnd();
    }

    public void InvertedWave()
    {
        grivaFail.InvertedWave();
    }
}
