/*
 * Runs an inventory bar that lives under a UI camera and collects items from the game world. Each
 * item is reparented to the bag, moved from its game-camera screen position to the same screen
 * spot in UI space, switched to the bag's layer, and then tweened into a numbered slot. Three
 * dictionaries keyed by item name hold the item's transform, its original parent and its slot.
 * ReturnItem and RemoveItemToCenter clear all three entries. AwardItem first shows the item over
 * the Bug while game input is off, and Show and Hide pop the whole bar in and out by scale.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdventurePropertyBagController : MonoBehaviour
{
    /// <summary>
    /// Slots run leftward in the bag's local x. Slot 2, for example, sits at local x = -240.
    /// </summary>
    const float kItemSpacing = 120f;
    
    public GameObject ItemParticle;

    AdventureGameController gameController;
    
    CameraController gameCameraController;
    CameraController uiCameraController;
    
    /// <summary>
    /// Both addItem and awardItem use Add, so a second item with a name already in the bag throws
    /// before any movement starts.
    /// </summary>
    Dictionary<string, Transform> itemDictionary = new Dictionary<string, Transform>();
    Dictionary<string, Transform> itemParentDictionary = new Dictionary<string, Transform>();
    Dictionary<string, int> itemSlotDictionary = new Dictionary<string, int>();

    /// <summary>
    /// Searches the scene on every access instead of caching the result.
    /// </summary>
    public static AdventurePropertyBagController Bag {
        get {
            return (AdventurePropertyBagController) FindObjectOfType(typeof(AdventurePropertyBagController));
        }
    }
    
    void Awake()
    {
        gameController = (AdventureGameController) FindObjectOfType(typeof(AdventureGameController));
        gameCameraController = Camera.main.GetComponent<CameraController>();
        // The parent must carry a CameraController. It is initialized here because TopRight is
        // read on the next line.
        uiCameraController = transform.parent.GetComponent<CameraController>();
        uiCameraController.InitializeCamera();
        transform.position = uiCameraController.TopRight + new Vector3(-300f, -90f, 100f);
    }
    
    public bool HasItem(string name) 
    {
        return itemDictionary.ContainsKey(name);
    }
    
    public void AddItem(string name, GameObject obj, Vector3 scale, Vector3 rotation)
    {
        StartCoroutine(addItem(name, obj, scale, rotation));
    }
    
    public void AwardItem(string name, GameObject obj, Vector3 scale, Vector3 rotation)
    {
        StartCoroutine(awardItem(name, obj, scale, rotation));
    }

    /// <summary>
    /// Returns the lowest slot index not held by any item and records it under name. If slots 0 and
    /// 2 are taken after slot 1's item was removed, the scan stops at 1, so gaps are reused.
    /// </summary>
    private int freeSlot(string name)
    {
        int slot = 0;
        while (itemSlotDictionary.ContainsValue(slot)) {
            slot++;
        }
        itemSlotDictionary[name] = slot;
        return slot;
    }

    /// <summary>
    /// Recurses through all descendants so that the whole hierarchy is drawn by whichever camera
    /// renders the target layer.
    /// </summary>
    private void setLayer(GameObject obj, int layer)
    {
        obj.layer = layer;
        foreach (Transform child in obj.transform) {    
            setLayer(child.gameObject, layer);
        }
    }

    /// <summary>
    /// Flies obj onto an item already in the bag and parents it there. An unknown parentItemName
    /// throws KeyNotFoundException. The object is not recorded in any dictionary. The caller must
    /// start this coroutine.
    /// </summary>
    public IEnumerator SendToItem(string parentItemName, GameObject obj, Vector3 scale, Vector3 rotation)
    {   
        Transform objTransform = obj.transform;
        
        GameObject particleObject = (GameObject) Instantiate(ItemParticle);
        particleObject.transform.parent = objTransform;
        particleObject.transform.localPosition = new Vector3(0, 0, 1);
        
        Transform parentTransform = itemDictionary[parentItemName];
        objTransform.parent = parentTransform;
        
        // Going through a screen point keeps the object on the same pixel when it switches from
        // the game camera to the UI camera, so it does not appear to jump.
        Vector3 screenPosition = gameCameraController.camera.WorldToScreenPoint(objTransform.position);
        Vector3 uiPosition = uiCameraController.camera.ScreenToWorldPoint(screenPosition);
        
        setLayer(obj, gameObject.layer);
        
        // Places the object 10 units nearer in z than the parent item.
        uiPosition.z = parentTransform.position.z - 10;
        objTransform.position = uiPosition;

        Vector3 endPosition = parentTransform.position;

        Vector3 offset = endPosition - objTransform.position;
        offset.z = 0;
        float distance = offset.magnitude;
        // Duration grows with planar distance at 2048 units per second. A distance of 1024 gives
        // 0.5 s, and zero distance gives zero duration.
        float duration = distance / 2048f;
        
        // Scale and rotation run alongside the move with the same duration, but only the move is
        // awaited.
        StartCoroutine(Vector3Easing.ScaleTo(objTransform, scale, duration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
        StartCoroutine(Vector3Easing.RotateTo(objTransform, rotation, duration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
        yield return StartCoroutine(Vector3Easing.MoveTo(objTransform, endPosition, duration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));

        // Emission stops first, and the 0.6 s wait lets particles already emitted play out before
        // the emitter is destroyed.
        particleObject.GetComponent<ParticleEmitter>().emit = false;
        yield return new WaitForSeconds(0.6f);
        
        Destroy(particleObject);
    }
    
    private IEnumerator addItem(string name, GameObject obj, Vector3 scale, Vector3 rotation)
    {   
        Transform objTransform = obj.transform;
        
        itemDictionary.Add(name, objTransform);
        // The original parent is kept so that ReturnItem can put the item back when no parent is
        // given.
        itemParentDictionary.Add(name, objTransform.parent);
        objTransform.parent = transform;
                
        Vector3 screenPosition = gameCameraController.camera.WorldToScreenPoint(objTransform.position);
        Vector3 uiPosition = uiCameraController.camera.ScreenToWorldPoint(screenPosition);
        
        setLayer(obj, gameObject.layer);
        
        objTransform.position = uiPosition;
        
        // The slot is claimed here, and TransformPoint applies the bag's current position,
        // rotation and scale to the local slot offset.
        Vector3 endPosition = new Vector3(freeSlot(name) * -kItemSpacing, 0f, 0f);
        endPosition = transform.TransformPoint(endPosition);
   
        Vector3 offset = endPosition - objTransform.position;
        offset.z = 0;
        float distance = offset.magnitude;
        float duration = distance / 2048f;
        
        StartCoroutine(Vector3Easing.ScaleTo(objTransform, scale, duration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
        StartCoroutine(Vector3Easing.RotateTo(objTransform, rotation, duration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
        yield return StartCoroutine(Vector3Easing.MoveTo(objTransform, endPosition, duration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
    }

    private IEnumerator awardItem(string name, GameObject obj, Vector3 scale, Vector3 rotation)
    {   
        Transform objTransform = obj.transform;
        
        itemDictionary.Add(name, objTransform);
        itemParentDictionary.Add(name, objTransform.parent);
        objTransform.parent = transform;

        Vector3 screenPosition = gameCameraController.camera.WorldToScreenPoint(objTransform.position);
        Vector3 uiPosition = uiCameraController.camera.ScreenToWorldPoint(screenPosition);

        setLayer(obj, gameObject.layer);
        
        objTransform.position = uiPosition;

        // Game control stays off while the item flies to the Bug and for the following 1 s pause.
        gameController.IsEnabled = false;
        // The Bug's world position is projected into UI space so that the item appears over it.
        Vector3 bugPosition = gameCameraController.camera.WorldToScreenPoint(gameController.Bug.transform.position);
        bugPosition = uiCameraController.camera.ScreenToWorldPoint(bugPosition);
        yield return StartCoroutine(Vector3Easing.MoveTo(objTransform, bugPosition, 0.4f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));

        yield return new WaitForSeconds(1f);
        gameController.IsEnabled = true;

        GameObject particleObject = (GameObject) Instantiate(ItemParticle);
        particleObject.transform.parent = objTransform;
        particleObject.transform.localPosition = new Vector3(0, 0, 1);
        
        // The particle is moved to the bag's layer so the UI camera draws it.
        setLayer(particleObject, gameObject.layer);

        Vector3 endPosition = new Vector3(freeSlot(name) * -kItemSpacing, 0f, 0f);
        endPosition = transform.TransformPoint(endPosition);

        // Measured from bugPosition, where the first move left the item.
        Vector3 offset = endPosition - bugPosition;
        offset.z = 0;
        float distance = offset.magnitude;
        float duration = distance / 2048f;
        
        StartCoroutine(Vector3Easing.ScaleTo(objTransform, scale, duration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
        StartCoroutine(Vector3Easing.RotateTo(objTransform, rotation, duration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
        yield return StartCoroutine(Vector3Easing.MoveTo(objTransform, endPosition, duration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));

        particleObject.GetComponent<ParticleEmitter>().emit = false;
        yield return new WaitForSeconds(0.6f);
        
        Destroy(particleObject);
    }
    
    /// <summary>
    /// Returns null when no item with that name is in the bag.
    /// </summary>
    public GameObject ItembyName(string name)
    {
        GameObject gameObject = null;
        
        if (itemDictionary.ContainsKey(name)) {
            gameObject = itemDictionary[name].gameObject;
        }
        
        return gameObject;
    }

    /// <summary>
    /// Does nothing for an unknown name. A null parent sends the item back to the parent it had
    /// when added. All three entries are removed before the item moves, so its slot is free at
    /// once.
    /// </summary>
    public IEnumerator ReturnItem(string name, Vector3 position, Transform parent)
    {
        if (!itemDictionary.ContainsKey(name)) {
            yield break;
        }
        
        Transform objTransform = itemDictionary[name];

        objTransform.parent = parent != null ? parent : itemParentDictionary[name];

        itemDictionary.Remove(name);
        itemParentDictionary.Remove(name);
        itemSlotDictionary.Remove(name);

        // This is the reverse of the conversion used when adding: from UI camera to game camera.
        Vector3 screenPosition = uiCameraController.camera.WorldToScreenPoint(objTransform.position);
        Vector3 gamePosition = gameCameraController.camera.ScreenToWorldPoint(screenPosition);
        
        // The item takes the layer of its new parent, so it is drawn again by the camera that
        // renders that parent.
        setLayer(objTransform.gameObject, objTransform.parent.gameObject.layer);
        
        objTransform.position = gamePosition;
       
        Vector3 offset = position - gamePosition;
        offset.z = 0;
        float distance = offset.magnitude;
        float duration = distance / 2048f;
        
        yield return StartCoroutine(Vector3Easing.MoveTo(objTransform, position, duration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
    }
    
    /// <summary>
    /// Drops the item from the bag's records but leaves it parented to the bag and on the bag's
    /// layer. It glides to the UI camera's center in x and y while keeping its own z.
    /// </summary>
    public IEnumerator RemoveItemToCenter(string name)
    {
        if (!itemDictionary.ContainsKey(name)) {
            yield break;
        }
        
        Transform objTransform = itemDictionary[name];
         
        itemDictionary.Remove(name);
        itemParentDictionary.Remove(name);
        itemSlotDictionary.Remove(name);

        Vector3 startPosition = objTransform.position;
        
        Vector3 endPosition = uiCameraController.transform.position;
        endPosition.z = startPosition.z;
        
        Vector3 offset = endPosition - startPosition;
        offset.z = 0;
        float distance = offset.magnitude;
        float duration = distance / 2048f;
        
        yield return StartCoroutine(Vector3Easing.MoveTo(objTransform, endPosition, duration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));       
    }
    
    /// <summary>
    /// Passes null so that the item returns to the parent it had when it was added.
    /// </summary>
    public IEnumerator ReturnItem(string name, Vector3 position)
    {
        yield return StartCoroutine(ReturnItem(name, position, null));
    }

    /// <summary>
    /// Gives a pop-in bounce: overshoot to 1.2 in 0.25 s, dip to 0.9 in 0.2 s, then settle to 1 in
    /// 0.15 s.
    /// </summary>
    public IEnumerator Show()
    {
        float duration = 0.2f;
        yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(transform, new Vector3(1.2f, 1.2f, 1.2f), duration * 1.25f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
        yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(transform, new Vector3(0.9f, 0.9f, 0.9f), duration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
        yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(transform, new Vector3(1f, 1f, 1f), duration * 0.75f, Vector3Easing.EaseTypeEnum.EaseInQuad));
    	// Sets the scale to exactly 1 after the last tween ends.
    	transform.localScale = new Vector3(1, 1, 1);
    }
    
    /// <summary>
    /// Swells to 1.2 in 0.15 s, then shrinks to zero in 0.25 s. Show must be called to make the bar
    /// visible again.
    /// </summary>
    public IEnumerator Hide()
    {
        float duration = 0.2f;
        yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(transform, new Vector3(1.2f, 1.2f, 1.2f), duration * 0.75f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
        yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(transform, Vector3.zero, duration * 1.25f, Vector3Easing.EaseTypeEnum.EaseInQuad));
    }
}
