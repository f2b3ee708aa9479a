/*
 * Scatters child objects named "Patch" with a random spin and depth offset, and, when a miner
 * sleep controller is assigned, lets that miner be woken. On waking, the miner honks and flashes
 * three times, waits 1.5 seconds, then goes back to sleep.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MineCartActivityController : MonoBehaviour
{
    public BugSleepController MinerSleepController;

    public AudioManager AudioManager;

    void Awake()
    {
        foreach (Transform patch in transform)
        {
            if (patch.name == "Patch")
            {
                patch.Rotate(0, 0, Random.value * 360);
                patch.Translate(0, 0, -Random.value);
            }
        }

        if (MinerSleepController != null)
        {
            MinerSleepController.OnAwakened += OnAwakened;
            MinerSleepController.CanWake = true;
        }
    }

    void OnAwakened(BugSleepController sleepController)
    {
        StartCoroutine(awake(sleepController));
    }

    IEnumerator awake(BugSleepController sleepController)
    {
        // Assumes the woken object also carries a MinerBugController.
        var miner = sleepController.GetComponent<MinerBugController>();

        yield return StartCoroutine(miner.HonkAndFlash(3));

        yield return new WaitForSeconds(1.5f);

        sleepController.Sleep();
    }
}
