using UnityEngine;
using System.Collections;

// The introduction played when the app starts (or on "PlayIntro"): the hero bug is introduced and the game
// welcomes the new player; the introduction object removes itself when done.
public class MainIntroductionController : MonoBehaviour
{
	public IEnumerator Play(ActorController hero)
	{
		hero.RespondIntroduction();
		yield return StartCoroutine(NarrationController.Manager.Welcome(0.5f, true));

		Destroy(gameObject);
	}
}
