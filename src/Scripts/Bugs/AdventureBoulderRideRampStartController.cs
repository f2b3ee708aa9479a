/*
 * A ramp start that holds the player's boulder and moves a bug onto it. Awake caches the child
 * boulder, the hit controller and the boulder's "BugPivot/Placeholder" transform, and MountBoulder
 * depends on all three.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdventureBoulderRideRampStartController : AdventureBoulderRideRampController
{
    private AdventureBoulderRideBoulderHitController hitController;
    private AdventureBoulderRideUserBoulderController boulderController;
    private Transform boulderBugPlaceholder;
    
    private void Awake()
    {
        boulderController = gameObject.GetComponentInChildren<AdventureBoulderRideUserBoulderController>();
        hitController = gameObject.GetComponentInChildren<AdventureBoulderRideBoulderHitController>();
        boulderBugPlaceholder = boulderController.transform.FindChild("BugPivot/Placeholder");        
    }
    
    public AdventureBoulderRideUserBoulderController Boulder
    {
        get { return boulderController; }   
    }
    
    public IEnumerator MountBoulder(AdventureBoulderRideTileController tileController, Transform bugTransform)
    {
        // The start and end points are each repeated, and the middle point lies halfway between
        // them. All five points sit at z = -420.
        Vector3[] path = new Vector3[5];
        path[0] = bugTransform.position;
        path[0].z = -420f;
        path[1] = path[0];
        
        path[3] = boulderBugPlaceholder.position;
        path[3].z = -420f;
        path[4] = path[3];
        path[2] = (path[0] + path[4]) * 0.5f;
        
        // This is set before the move, so hits during the ride are reported to the given tile.
        hitController.TileController = tileController;

        yield return StartCoroutine(Vector3Easing.MovePath(bugTransform, path, 2.5f, null));
        
        boulderController.AttachBug(bugTransform);
    }
}    
