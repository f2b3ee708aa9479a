/*
 * Plays an introduction cutscene for an adventure only when its activity is Adventure and the
 * player's achieved level for it is below the adventure's level. Play is a coroutine that shows a
 * mini loader, frees unused assets and instantiates the AdventureIntroduction prefab, then
 * prepares it with CurrentBug. After that it fades an overlay sprite and the viewport in, runs the
 * introduction, fades them out, destroys the instance and deactivates itself. The prepared tile's
 * castle apex event is routed to OnApexMoment, which makes the bug emit an exclamation, so
 * CurrentBug must be set before Play starts.
 */
using UnityEngine;
using System.Collections;

public class MainAdventureIntroductionController : MonoBehaviour 
{
    public tk2dSprite OverlaySprite;
    public Transform ViewPortTransform;
    [HideInInspector]
    public GameObject CurrentBug;

    public IEnumerator Play(Adventure adventure)
    {
        if (adventure.Activity == ActivityEnum.Adventure)
        {
            LevelEnum levelAchieved = BugMazing.ActivityLevel(adventure.Activity);
            // When the achieved level is equal or higher, the coroutine ends without yielding or
            // showing anything.
            if (levelAchieved < adventure.Level)
            {
                // The material and its shader are captured before any change so the shader can be
                // put back after the introduction.
                Material renderMaterial = ViewPortTransform.renderer.material;
                Shader originalShader = renderMaterial.shader;

                gameObject.SetActive(true);

                LoaderController.Loader.ShowMini();
                // Waits one frame so the mini loader can appear before the unload and garbage
                // collection run.
                yield return null;

                Resources.UnloadUnusedAssets();
                System.GC.Collect();

                GameObject introductionObject = Instantiate(Resources.Load("AdventureIntroduction")) as GameObject;
                introductionObject.SetActive(true);
                AdventureIntroductionGameController introductionController = introductionObject.GetComponent<AdventureIntroductionGameController>();


                MusicManager.Manager.FadeOutAndPause();

                // The cast requires the prepared CurrentTile to be an
                // AdventureFinishCastleTileController, and the handler is only subscribed after
                // preparation finishes.
                yield return StartCoroutine(introductionController.PrepareIntroduction(adventure, CurrentBug));
                ((AdventureFinishCastleTileController)(introductionController.CurrentTile)).Castle.OnIntroductionApexMoment
                    += OnApexMoment;

                LoaderController.Loader.HideMini();

                StartCoroutine(CurrentBug.transform.RotateTo(40, 0.3f, FloatEasing.EaseTypeEnum.EaseInOutQuad));
                
                OverlaySprite.gameObject.SetActive(true);
                OverlaySprite.transform.SetAlphaTK2D(0.0f);
                StartCoroutine(OverlaySprite.transform.FadeToTK2D(1.0f, 0.5f, FloatEasing.EaseTypeEnum.Linear));

                ViewPortTransform.gameObject.SetActive(true);
                
                // The overlay and the viewport both fade over 0.5 seconds, so they reach full
                // alpha together.
                yield return StartCoroutine(fade(true));

                // Replace the shader we use to show the introduction
                // so that we do not have to build a whole new shader
                // for this capability
                renderMaterial.shader = Shader.Find("Unlit/Texture");

                yield return StartCoroutine(introductionController.IntroduceAdventure(adventure, CurrentBug));

                // Restore the original shader we were using
                renderMaterial.shader = originalShader;

                MusicManager.Manager.FadeInAndResume();

                StartCoroutine(OverlaySprite.transform.FadeToTK2D(0.0f, 0.5f, FloatEasing.EaseTypeEnum.Linear));
                yield return StartCoroutine(fade(false));
                ViewPortTransform.gameObject.SetActive(false);

                Destroy(introductionObject);
                Resources.UnloadUnusedAssets();

                gameObject.SetActive(false);
            }
        }
    }

    private void OnApexMoment()
    {
        CurrentBug.GetComponent<ActorController>().EmitExclamation(2, ViewPortTransform.position, 175.0f);
    }

    private IEnumerator fade(bool isStart)
    {
        // Time grows by deltaTime / 0.5 and is clamped, so the fade lasts about half a second and
        // ends exactly at alpha 1 or 0; at 60 fps each frame adds about 0.033.
        ViewPortTransform.SetColor(Color.white);
        float time = 0;
        while (time < 1)
        {
            time = Mathf.Clamp01(time + Time.deltaTime / 0.5f);
            float alpha = isStart ? time : 1- time;
            ViewPortTransform.SetAlpha(alpha);
            yield return null;
        }
    }
}
