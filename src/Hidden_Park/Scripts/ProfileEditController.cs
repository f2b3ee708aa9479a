/*
 * Runs a profile edit card in Unity. Awake lays out the card and back button from the camera's
 * bounds. While the component is enabled, touches are routed to rename, picture, delete, reset or
 * back. A rename opens an on-screen keyboard from OnGUI, and editCompleted saves the trimmed text
 * through ProfileManager. Delete and reset each show a confirm dialog and then a notify dialog.
 * New or Edit sets which profile every later call works on.
 */
using UnityEngine;
using com.galbevex.toolkit.common;

namespace com.galbevex.toolkit.profiles
{
public class ProfileEditController : MonoBehaviour
{

	public ProfilesController Controller;
	public GameObject Card;
	public Collider DeleteButton;
	public TextMesh DeleteText;
	public Collider BackButton;
	public Collider NameButton;
	public TextMesh NameText;
	public Collider PictureButton;
	public TextMesh PictureText;
	public Collider ResetButton;
	public Transform Picture;
	public ConfirmDialogController Confirm;
	public NotifyDialogController Notify;
	public GUISkin Skin;

	bool isConfirming;
		
	/// <summary>
	/// Stays -1 until New or Edit picks a profile.
	/// </summary>
	private int profileIndex = -1;
	private string profileName = string.Empty;
		
	#region Unity Lifecycle
	void Awake ()
	{
		Localization.LocalizeGameObject("(profiles)","Page2/Card/NameTitle",new Vector2(4,4),390);
		Localization.LocalizeGameObject(null,"Page2/Card/NameButton/Text",new Vector2(4,4),390);
		Localization.LocalizeGameObject("(profiles)","Page2/Card/PictureButton/Text",new Vector2(4,4),390);
		Localization.LocalizeGameObject("(profiles)","Page2/Card/ResetButton/Text",new Vector2(4,4),390);
		Localization.LocalizeGameObject("(profiles)","Page2/Card/DeleteButton/Text",new Vector2(4,4),390);

		CameraController cc = Camera.main.GetComponent<CameraController>();
		cc.InitializeCamera();
			
		Vector3 p = Card.transform.position;
		// Centres the card vertically on the camera's centre, then puts the back button 100 units
		// right of and above the bottom-left corner, keeping its own z depth.
		p.y = cc.Center.y;
		Card.transform.position = p;
			
		p = cc.BottomLeft;
		p.x += 100;
		p.y += 100;
		p.z = BackButton.transform.position.z;
		BackButton.transform.position = p;

		// Stored so updateName can undo any earlier ShrinkToFit scaling before it fits new text.
		nameDefaultScale = NameText.transform.localScale;
	}
		
	void OnEnable ()
	{
		TouchManager.OnTouchStarted += OnTouchStarted;
	}
		
	void OnDisable ()
	{
		TouchManager.OnTouchStarted -= OnTouchStarted;
	}
		
		
	bool isEditing = false;
	Vector3 nameDefaultScale;
	public void OnTouchStarted (TouchManagerTouch touch)
	{
		// True while a dialog is up and for 0.75 s after it closes, so taps in that time reach no
		// button on the card.
		if (isConfirming)
			return;

		if (TouchManager.HitsCollider(touch, BackButton)) {
			Camera.main.audio.Play();
			// An open name edit is saved before the screen goes back to the profile list.
			editCompleted();
			Controller.ShowProfiles();
			return;
		}

		if (TouchManager.HitsCollider(touch, NameButton)) {
			Camera.main.audio.Play();
			editName();
			return;
		}

		if (TouchManager.HitsCollider(touch, PictureButton)) {
			Camera.main.audio.Play();
			Controller.SelectPicture(profileIndex);
			return;
		}

		if (TouchManager.HitsCollider(touch, DeleteButton)) {
			Camera.main.audio.Play();
			editCompleted();
			// Set before the dialog shows; only delayedClearConfirming clears it, after the yes or
			// no path.
			isConfirming = true;
			var info = Localization.LocalizedString("(profiles)","Delete the user profile and its scores");
			Confirm.Show(info,deleteYes,deleteNo);
			return;
		}
		if (TouchManager.HitsCollider(touch, ResetButton)) {
			Camera.main.audio.Play();
			editCompleted();
			isConfirming = true;
			var info = Localization.LocalizedString("(profiles)","Reset the scores and achievements");
			Confirm.Show(info,resetYes,resetNo);
			return;
		}
	}
		
	TouchScreenKeyboard keyboard;
	string editingName = string.Empty;
	void OnGUI ()
	{
		if (isEditing) {

			GUI.skin = Skin;

			// OnGUI can run several times a frame, so the keyboard opens only while none is held;
			// editCompleted drops it so the next edit opens a fresh one.
			if (null == keyboard)
				keyboard = TouchScreenKeyboard.Open(editingName, TouchScreenKeyboardType.NamePhonePad, false, false, false, false,
			                                    "(enter user name)");

			// Once the user finishes typing, the typed text becomes the pending name and is saved
			// at once.
			if (null != keyboard && keyboard.done) {
				editingName = keyboard.text;
				editCompleted();
			}
		}
	}
		
	#endregion
		
	void editName() {
		editingName = profileName;
		// The placeholder name is turned into empty text so the user doesn't start editing it.
		if (editingName == ProfileManager.kNoName)
			editingName = string.Empty;
		isEditing = true;
	}
	void editCompleted() {
		keyboard = null;
		// The keyboard is dropped even when no edit is open, but a name is saved only if editName
		// started an edit.
		if (!isEditing)
			return;
		isEditing = false;
		// For example, "  Ann " is saved as "Ann"; an all-space entry becomes empty and is shown
		// as kNoName.
		profileName = editingName.Trim();
		updateName(profileName);
		ProfileManager.ProfileNameSet(profileIndex,profileName);
	}
		
	void updateName(string name) {
		NameText.transform.localScale = nameDefaultScale;
		// Null, empty and whitespace-only names all show the kNoName placeholder.
		if (name != null && name.Trim().Length < 1)
			name = null;
		if (name == null)
			NameText.text = ProfileManager.kNoName;
		else	
			NameText.text = name;
		Localization.ShrinkToFit(NameText, 550);
	}
		
	public void New() {
		NameButton.renderer.enabled = true;
		PictureButton.gameObject.SetActive(true);
		PictureText.renderer.enabled = true;
		Picture.renderer.material = ProfileManager.MaterialForPicture(ProfileManager.PictureEnum.Default);
		DeleteButton.gameObject.SetActive(true);
		DeleteText.gameObject.SetActive(true);
			
		// The new profile is signed in at once and starts with the default picture and the
		// placeholder name.
		profileIndex = ProfileManager.New();
		ProfileManager.SignIn(profileIndex);
		profileName = ProfileManager.kNoName;
		updateName(profileName);
	}
		
	public void Edit(int index) {
		// The guest profile can't be renamed, given a picture or deleted, but its reset button
		// stays.
		NameButton.renderer.enabled = (index!=ProfileManager.kGuestIndex);
		PictureButton.gameObject.SetActive((index!=ProfileManager.kGuestIndex));
		PictureText.renderer.enabled = (index!=ProfileManager.kGuestIndex);
		DeleteButton.gameObject.SetActive((index!=ProfileManager.kGuestIndex));
		// The delete label follows whether the delete button is active in the hierarchy.
		DeleteText.gameObject.SetActive(DeleteButton.gameObject.activeInHierarchy);
			
		profileIndex = index;
		profileName = ProfileManager.ProfileName(profileIndex);
			
		Picture.renderer.material = ProfileManager.MaterialForPicture(ProfileManager.ProfilePicture(profileIndex));
			
		updateName(profileName);
	}
	
	public void deleteYes(){
		ProfileManager.Delete(profileIndex);
		var info = Localization.LocalizedString("(profiles)","User profile has been deleted");
		// The notify dialog's callback, deleteCompleted, unblocks touches and returns to the
		// profile list.
		Notify.Show(info,deleteCompleted);
	}
	public void deleteNo(){
		Invoke("delayedClearConfirming", .75f);
	}
	public void deleteCompleted() {
		Invoke("delayedClearConfirming", .75f);
		editCompleted();
		Controller.ShowProfiles();
	}

	public void resetYes(){
		ProfileManager.Reset(profileIndex);
		var info = Localization.LocalizedString("(profiles)","User profile has been reset");
		Notify.Show(info,resetCompleted);
	}
	public void resetNo(){
		Invoke("delayedClearConfirming", .75f);
	}
	public void resetCompleted() {
		// After a reset the card stays open; only the touch block is lifted.
		Invoke("delayedClearConfirming", .75f);
	}
	
	void delayedClearConfirming(){
		isConfirming = false;
	}
}
}
