/*
 * Plays the miner's celebration when a track is completed. After half a second, the miner honks
 * and flashes four times while a waggle coroutine rocks it; the waggle is stopped once that
 * flashing ends, and a single honk and flash follows.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MineCartTrackEndController : MonoBehaviour
{
    public MinerBugController Miner;
    public AdventureSignController Sign;

    private bool isWaggling;
    public IEnumerator TrackCompleted()
    {
        yield return new WaitForSeconds(0.5f);
        
        var honkAndFlashing = StartCoroutine(Miner.HonkAndFlash(4));
        
        StartCoroutine(minerWaggle());

        yield return honkAndFlashing;

        isWaggling = false;

        yield return StartCoroutine(Miner.HonkAndFlash(1));
    }

    IEnumerator minerWaggle()
    {
        // The flag keeps a second waggle loop from starting while one is running; TrackCompleted
        // clears it to end the loop.
        if (isWaggling)
        {
            yield break;
        }

        isWaggling = true;
        var angle = Miner.transform.localEulerAngles.z;
        yield return StartCoroutine(FloatEasing.RotateToLocal(Miner.transform, angle - 5, 0.05f, FloatEasing.EaseTypeEnum.EaseOutQuad));

        // After the flag clears, the current pair of swings still finishes before this check ends
        // the loop.
        while (isWaggling)
        {
            yield return StartCoroutine(FloatEasing.RotateToLocal(Miner.transform, angle + 5, 0.1f, FloatEasing.EaseTypeEnum.EaseInOutQuad));
            yield return StartCoroutine(FloatEasing.RotateToLocal(Miner.transform, angle - 5, 0.1f, FloatEasing.EaseTypeEnum.EaseInOutQuad));
        }

        // Returns to the angle captured at the start, so the rocking leaves no net tilt.
        yield return StartCoroutine(FloatEasing.RotateToLocal(Miner.transform, angle, 0.05f, FloatEasing.EaseTypeEnum.EaseInOutQuad));
    }
}
