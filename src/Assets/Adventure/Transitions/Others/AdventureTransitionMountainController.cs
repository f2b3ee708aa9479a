/*
 * Sets fixed local z depths (both edges −25, fill −26, bridge −27) to layer the mountain parts.
 */
using UnityEngine;

public class AdventureTransitionMountainController : AdventureTransitionController
{
    void Awake()
    {
        SetLocalZ(transform.FindChild("EdgeLeft"), -25);
        SetLocalZ(transform.FindChild("EdgeRight"), -25);
        SetLocalZ(transform.FindChild("Fill"), -26);
        SetLocalZ(transform.FindChild("Bridge"), -27);
    }
}
