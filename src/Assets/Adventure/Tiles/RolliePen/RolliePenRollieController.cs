/*
 * Plays the "Boing" sound at a random pitch when the rollie hits anything but the pen tile or the
 * bug, and stays silent while the game controller is missing or disabled.
 */
using UnityEngine;
using Vectrosity;

public class RolliePenRollieController : MonoBehaviour
{
    public AdventureGameController GameController;
    public AudioManager AudioManager;

    private void OnCollisionEnter(Collision collision)
    {
        if (GameController == null) return;
        if (!GameController.IsEnabled) return;
        string name = collision.gameObject.name;
        if (name == "RolliePenTile")
        {
            return;
        }
        else if (name == "Bug")
        {
        }
        else
        {
            float pitch = UnityEngine.Random.Range(0.8f, 1.0f);
            AudioManager.Play("Boing", pitch);
        }
    }
}
