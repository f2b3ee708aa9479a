/*
 * Exposes a virtual IsFlying flag that reads false and ignores writes here, and Fly and StopFlying
 * set it through that property.
 */
using UnityEngine;

public class FlyingBugController : SwarmingBugController {
    
    
    public FlyingBugController() {
        
    }
    
    public virtual bool IsFlying {
        get {
            return false;
        }
        
        set {
            
        }
        
    }
    
    public void Fly() {
        IsFlying = true;
    }
    
    public void StopFlying() {
        IsFlying = false;
    }
}
