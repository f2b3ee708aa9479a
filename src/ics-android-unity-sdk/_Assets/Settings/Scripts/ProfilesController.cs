/*
 * Drives a three-page profiles screen. On Awake it localizes the title, sets up the main camera
 * and opens the profile list. ShowProfiles, EditProfile, NewProfile and SelectPicture each leave
 * only their page active, then call into that page once it is visible. Touch and back-button
 * handlers are attached only while the controller is enabled. A touch on the close collider plays
 * the camera's sound and loads the scene named in ReturnLevelName.
 */
using UnityEngine;
using com.galbevex.toolkit.common;

namespace com.galbevex.toolkit.profiles
{
	public class ProfilesController : MonoBehaviour
	{
		/// <summary>
		/// Static, so another script can change the destination before this scene runs; a null
		/// value makes OnBackButton do nothing.
		/// </summary>
		public static string ReturnLevelName = "Main";
		
		public Collider CloseButton;
		public ProfilesEditController Page1;
		public ProfileEditController Page2;
		public ProfilePicturesController Page3;

		public void Awake(){
			Localization.LocalizeGameObject("(profiles)", "Page/Title", "PROFILES", Color.clear, new Vector2(6f, 6f), 1500f);
			CameraController cameraController = Camera.main.GetComponent<CameraController>();
			cameraController.InitializeCamera();
			ShowProfiles();
		}

		private void OnEnable(){
			TouchManager.OnTouchStarted += OnTouchStarted;
			TouchManager.OnBackButton += OnBackButton;
		}

		/// <summary>
		/// Detaching here matches OnEnable, so the static TouchManager events stop reaching this
		/// instance once it is disabled.
		/// </summary>
		private void OnDisable(){
			TouchManager.OnTouchStarted -= OnTouchStarted;
			TouchManager.OnBackButton -= OnBackButton;
		}

		public void OnBackButton(){
			if (ReturnLevelName != null){
				Application.LoadLevel(ReturnLevelName);
			}
			return;
		}

		private void OnTouchStarted(TouchManagerTouch touch){
			if (TouchManager.HitsCollider(touch, CloseButton.collider)){
				Camera.main.audio.Play();
				OnBackButton();
				return;
			}
		}

		public void ShowProfiles(){
			Page1.gameObject.SetActive(true);
			Page2.gameObject.SetActive(false);
			Page3.gameObject.SetActive(false);
			Page1.Refresh();
		}

		public void EditProfile(int index){
			Page1.gameObject.SetActive(false);
			Page2.gameObject.SetActive(true);
			Page3.gameObject.SetActive(false);
			Page2.Edit(index);
		}

		public void NewProfile(){
			Page1.gameObject.SetActive(false);
			Page2.gameObject.SetActive(true);
			Page3.gameObject.SetActive(false);
			Page2.New();
		}

		public void SelectPicture(int profileIndex){
			Page1.gameObject.SetActive(false);
			Page2.gameObject.SetActive(false);
			Page3.gameObject.SetActive(true);
			Page3.Select(profileIndex);
		}
	} 
}
