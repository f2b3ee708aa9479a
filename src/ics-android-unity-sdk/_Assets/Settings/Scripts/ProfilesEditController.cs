/*
 * Shows the profiles as a sideways-scrolling row of cards and handles touches on that row. Refresh
 * rebuilds the cards from ProfileManager in name order and keeps a map from each card's position
 * back to its ProfileManager index. Touches on the new button or on a card's sign-in or edit
 * button go to ProfileManager or Controller. Any other touch drags the row, and on release it
 * eases by one or two cards. A shared counter stops an older scroll as soon as a new drag or
 * scroll begins.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using com.galbevex.toolkit.common;

namespace com.galbevex.toolkit.profiles
{
	public class ProfilesEditController : MonoBehaviour
	{	
		public ProfilesController Controller;
		public GameObject NewButton;
		public GameObject Profiles;
		public GameObject ProfilePrefab;

		/// <summary>
		/// Position, in sorted order, of the leftmost visible card; scrollToIndex sets it.
		/// </summary>
		private int profileIndex;
		private int profileCount;
		private ProfilesProfileController[] profileControllerArray;
		/// <summary>
		/// Maps a card's sorted position to its ProfileManager index, so touches and pictures reach
		/// the right profile.
		/// </summary>
		private int[] profileIndexArray;
		private string[] profileNameArray;

		private void Awake(){
			Localization.LocalizeGameObject("(profiles)", "Page1/NewButton/Text", "NEW", Color.clear, new Vector2(5f, 5f), 650f);
			CameraController cameraController = Camera.main.GetComponent<CameraController>();
			cameraController.InitializeCamera();
			// Puts the camera's centre half a view height below 1536, and the row is then moved to
			// the same height.
			Vector3 position = new Vector3(1024f, 1536f - cameraController.Height * 0.5f, 0f);
			cameraController.SetPosition(position);
			Initialize();
			Vector3 profilesPosition = Profiles.transform.position;
			profilesPosition.y = position.y;
			Profiles.transform.position = profilesPosition;
			// Places the new button 275 left of and 100 above the view's bottom-right corner.
			Vector3 newButtonPosition = cameraController.BottomRight;
			newButtonPosition.x -= 275f;
			newButtonPosition.y += 100f;
			newButtonPosition.z = NewButton.transform.position.z;
			NewButton.transform.position = newButtonPosition;
			if (!SettingsManager.ProfilesAdmin){
				NewButton.SetActive(false);
			}
		}

		private bool isInitialized;
		/// <summary>
		/// isInitialized becomes true only while the object is active in the hierarchy, so a call
		/// made while it is inactive does nothing and a later call tries again.
		/// </summary>
		private void Initialize(){
			if (isInitialized){
				return;
			}
			if (!gameObject.activeInHierarchy){
				return;
			}
			isInitialized = true;
		}

		private void OnEnable(){
			TouchManager.OnTouchStarted += OnTouchStarted;
		}

		private void OnDisable(){
			TouchManager.OnTouchStarted -= OnTouchStarted;
		}

		private void OnTouchStarted(TouchManagerTouch touch){
			if (TouchManager.HitsCollider(touch, NewButton.collider)){
				Camera.main.audio.Play();
				Controller.NewProfile();
				return;
			}
			// Only the first card whose sign-in or edit area was hit acts; the sign-in check comes
			// first.
			for (int i = 0; i < profileControllerArray.Length; i++){
				ProfilesProfileController profileController = profileControllerArray[i];
				if (profileController.IsSignInTouched(touch)){
					ProfileManager.SignIn(profileIndexArray[i]);
					Camera.main.audio.Play();
					Controller.OnBackButton();
					return;
				}
				if (profileController.IsEditTouched(touch)){
					Camera.main.audio.Play();
					Controller.EditProfile(profileIndexArray[i]);
					return;
				}
			}
			if (!TouchManager.isDragging(Profiles)){
				// Bumping the counter makes any running scroll coroutine stop, so the drag
				// controls the row alone.
				scrollToIndexCounter++;
				TouchManagerDrag drag = TouchManager.drag(touch.id, Profiles);
				drag.OnDragMoved += ProfilesDragMoved;
				drag.OnDragDropped += ProfilesDragDropped;
			}
		}

		private void ProfilesDragDropped(TouchManagerTouch touch, TouchManagerDrag drag){
			float itemWidth = 962.56f;
			float dragAmount = (touch.lastPosition - touch.startPosition).x;
			if (Mathf.Abs(dragAmount) > 50f){
				int delta = 1;
				// A release past 50 units moves one card, or two past one card width. A leftward
				// drag of 1000 from index 1 gives delta 2 and asks for index 3.
				if (Mathf.Abs(dragAmount) > itemWidth){
					delta = 2;
				}
				if (dragAmount > 0f){
					delta *= -1;
				}
				int newIndex = profileIndex + delta;
				StartCoroutine(scrollToIndex(newIndex));
			}
		}

		private void ProfilesDragMoved(TouchManagerTouch touch, TouchManagerDrag drag){
			Vector3 position = Profiles.transform.position;
			// Only x follows the drag; y and z stay where they were.
			position.x = drag.suggestedPosition.x;
			Profiles.transform.position = position;
		}

		public void Refresh(){
			Initialize();
			// delete profiles
			if (profileControllerArray != null){
				// Cards from the previous Refresh are destroyed before the arrays are rebuilt.
				for (int i = profileControllerArray.Length - 1; i >= 0; i--){
					UnityEngine.Object.Destroy(profileControllerArray[i].gameObject);
				}
			}
			float itemWidth = 962.56f;
			float itemPaddingLeft = 61.44f;
			profileCount = ProfileManager.ProfileCount();
			profileIndexArray = new int [profileCount];
			profileNameArray = new string [profileCount];
			for (int i = 0; i < profileCount; i++){
				profileIndexArray[i] = i;
				profileNameArray[i] = ProfileManager.ProfileName(i);
			}
			// sort profiles
			for (int j = 0; j < profileCount; j++){
				// The inner loop starts at 1, so the first profile keeps its place and only the
				// others are bubble-sorted by name.
				for (int i = 1; i < profileCount - 1; i++){
					if (profileNameArray[i].CompareTo(profileNameArray[i + 1]) > 0){
						int temp = profileIndexArray[i];
						string tempName = profileNameArray[i];
						profileIndexArray[i] = profileIndexArray[i + 1];
						profileNameArray[i] = profileNameArray[i + 1];
						profileIndexArray[i + 1] = temp; 
						profileNameArray[i + 1] = tempName;
					}
				}
			}
			bool admin = SettingsManager.ProfilesAdmin;
			profileControllerArray = new ProfilesProfileController[profileCount];
			// instantiate profiles
			for (int i = 0; i < profileCount; i++){
				// Card i is centred at 61.44 + i × 962.56 + 481.28, so card 0 sits at 542.72.
				// Padding on both sides plus two card widths add up to 2048.
				float positionX = itemPaddingLeft + i * itemWidth + itemWidth * 0.5f;
				GameObject profileObject =(GameObject)GameObject.Instantiate(ProfilePrefab);
				profileObject.SetActive(true);
				profileObject.transform.parent = Profiles.transform;
				profileObject.transform.localPosition = new Vector3(positionX, 0f, 0f);
				if (!admin){
					profileObject.transform.FindChild("EditButton").gameObject.SetActive(false);
				}
				ProfilesProfileController profileController = profileObject.GetComponent<ProfilesProfileController>();
				profileController.Name = profileNameArray[i];
				profileController.transform.FindChild("Picture").renderer.material = ProfileManager.ProfilePictureMaterial(profileIndexArray[i]);
				profileControllerArray[i] = profileController;
				// The signed-in profile's button turns green and reads the localized "SIGNED IN".
				if (profileIndexArray[i] == ProfileManager.SignedInIndex){
					Transform signInButton = profileController.transform.FindChild("SignInButton");
					tk2dSprite sprite = signInButton.GetComponent<tk2dSprite>();
					sprite.SetSprite("button-green");
					Transform text = profileController.transform.FindChild("SignInButton/Text");
					TextMesh textMesh = text.GetComponent<TextMesh>();
					textMesh.text = Localization.LocalizedString("(profiles)", "SIGNED IN");
				}
				Localization.ShrinkToFit(profileController.transform.FindChild("SignInButton/Text").GetComponent<TextMesh>(), 320f);
			}
		}

		private int scrollToIndexCounter;

		private IEnumerator scrollToIndex(int index){
			float itemWidth = 962.56f;
			// The index is clamped to 0 through profileCount − 2, so the last two cards can fill
			// the row. With 5 profiles the highest index is 3, and a single profile gives 0.
			if (index > profileCount - 2){
				index = profileCount - 2;
			}
			if (index < 0){
				index = 0;
			}
			profileIndex = index;
			scrollToIndexCounter++;
			int currentCounter = scrollToIndexCounter;
			Vector3 fromPosition = Profiles.transform.position;
			Vector3 toPosition = fromPosition;
			toPosition.x = - itemWidth * index;
			float time = 0f;
			// The easing takes 0.25 s. It ends early if the counter changes, which happens when a
			// drag or another scroll starts.
			while (time < 1f && currentCounter == scrollToIndexCounter){
				time = Mathf.Clamp01(time + Time.deltaTime/0.25f);
				Profiles.transform.position = Vector3Easing.easeInOutQuad(fromPosition, toPosition, time);
				yield return null;
			}
		}
	}
}
