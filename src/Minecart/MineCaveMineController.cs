/*
 * Drives a miner along randomly chosen paths in an endless loop while enabled. Start turns each
 * PathController into evenly spaced points at the miner's depth. The loop moves the miner along
 * one path over TotalDuration seconds, pausing once midway, and waits RepeatDelay between runs.
 * While something is detected ahead, the miner stops advancing and honks with a flashing light.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MineCaveMineController : MonoBehaviour
{
    public AdventureMineCaveTileController Tile;

    public MinerBugController Miner;

    public PathController[] Paths;
    
    public float TotalDuration = 6.0f;
    public float RepeatDelay = 3.0f;
    public float PauseDelay = 2.0f;

    List<Vector3[]> paths = new List<Vector3[]>();

    void Start()
    {
        foreach (var pathController in Paths)
        {
            var path = pathController.Path(Miner.transform.position.z);

            // postulate that the spacing is alway 25 pixels (each step)
            path = PathController.EqualizeBezierPath(path, 25);
            path = PathController.ModifyPath(path, 0, path.Length - 1, true, true);

            paths.Add(path);
        }
    }

    void OnEnable()
    {
        StartCoroutine(minerLoop());
    }

    IEnumerator minerLoop()
    {
        // Start runs after the first OnEnable, so waiting a frame lets Start fill paths before one
        // is picked.
        yield return null;

        Miner.AutoFace();

        while (true)
        {
            var path = paths[Random.Range(0, paths.Count)];
            Miner.transform.position = path[0];

            bool hasPaused = false;
            var pausePointPercent = Random.Range(0.4f, 0.6f);

            float time = 0.01f;
            while (time < 1f)
            {
                // Layer mask 1 selects only the Default layer; the sphere of radius 80 is tested
                // 110 units along the miner's local y.
                int barrierLayer = 1;
                var position = Miner.transform.TransformPoint(new Vector3(0, 110, 0)); // centre of the miner between spot lights in front
                bool collisionAhead = Physics.CheckSphere(position, 80, barrierLayer);

                // HACK: ignore obstruction right after beginning and truned the corner
                if (time < 0.05f)
                {
                    collisionAhead = false;
                }

                if (time > 0.8f)
                {
                    collisionAhead = false;
                }

                // Example: with TotalDuration 6 and a 1/60 s frame, time grows by about 0.0028 per
                // unblocked frame.
                if (!collisionAhead)
                {
                    time = Mathf.Clamp01(time + Time.deltaTime / TotalDuration);
                    Miner.transform.position = Vector3Easing.InterpolatePath(path, time); 
                }
                else
                {
                    // Time does not advance while blocked; each blocked pass spends half a second
                    // in isBlocked before checking again.
                    yield return StartCoroutine(isBlocked());
                }


                // pausePointPercent lies between 0.4 and 0.6, so the single PauseDelay stop lands
                // near the middle of the path.
                if (!hasPaused && time >= pausePointPercent)
                {
                    hasPaused = true;
                    yield return new WaitForSeconds(PauseDelay);
                }

                yield return null;
            }

            yield return new WaitForSeconds(RepeatDelay);
        }
    }

    private IEnumerator isBlocked()
    {
        Tile.AudioManager.Play("Honk", Random.Range(0.9f, 1.1f));

        Miner.IsLightOn = true;
        yield return new WaitForSeconds(0.25f);
        Miner.IsLightOn = false;
        yield return new WaitForSeconds(0.25f);
    }
}
