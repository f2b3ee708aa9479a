/*
 * Links one rotary switch to a bridge: as the switch turns, the bridge swings up to 90 degrees and
 * the chain texture scrolls, and once switched the river barrier's collider is turned off and
 * success feedback plays.
 */
using UnityEngine;

public class RotaryBridgePassController : MonoBehaviour
{
    public AdventureSwitchRotaryController RotarySwitch;
    public GameObject Bridge;
    public Material ChainMaterial;

    [HideInInspector] public AdventureGameController GameController;

    private Vector3 bridgeStartAngle = Vector3.zero;
    private Vector2 chainMaterialOffset = Vector2.zero;

    void Awake()
    {
        // Start values are stored before any turn so each update offsets from them rather than
        // adding to the last update.
        chainMaterialOffset = ChainMaterial.mainTextureOffset;
        bridgeStartAngle = Bridge.transform.localEulerAngles;
        RotarySwitch.OnPercentChanged += OnRotaryPercentChanged;
        RotarySwitch.OnSwitched += OnRotarySwitched;
    }

    public float RequiredAngle
    {
        set { RotarySwitch.RequiredAngle = value; }
    }

    public bool IsClockwise
    {
        set { RotarySwitch.IsClockwise = value; }
    }

    public bool IsCompleted
    {
        get { return RotarySwitch.IsSwitched; }
    }

    public void OnRotaryPercentChanged(AdventureSwitchRotaryController rotary, float percent)
    {
        // Example: percent 0.5 gives 45 degrees past the start angle and a chain offset of 0.125.
        Vector3 angle = bridgeStartAngle + new Vector3(0, 0, Mathf.Lerp(0, 90, percent));
        Bridge.transform.localEulerAngles = angle;

        chainMaterialOffset.y = percent * 0.25f;
        ChainMaterial.mainTextureOffset = chainMaterialOffset;
    }

    private void OnRotarySwitched(AdventureSwitchController rotary)
    {
        transform.FindChild("River/BarrierCenter").collider.enabled = false;
        GameController.AudioManager.Play("Right");
        StartCoroutine(NarrationController.Manager.GoodJob(delay: 0.5f));
    }
}
