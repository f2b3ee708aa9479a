/*
 * Shows a two-row strip of profile pictures that can be dragged sideways, or tapped to assign a
 * picture to the profile being edited. Awake builds the strip from a prefab and places the strip
 * and the back button using the camera's bounds. Select must record a profile index before a tap
 * can assign a picture to it. A touch either hits the back button or starts a drag of the strip.
 * Releasing the drag either snaps the strip by whole columns through scrollToIndex or counts as a
 * tap on a picture. scrollToIndexCounter is shared so that a newer scroll or drag ends an older
 * scroll animation.
 */
using UnityEngine;
using System.Collections;
using com.galbevex.toolkit.common;

namespace com.galbevex.toolkit.profiles
{
public class ProfilePicturesController : MonoBehaviour
{
	public ProfilesController Controller;
	public GameObject Pictures;
	public GameObject PicturePrefab;
	public Collider BackButton;
		
	private int scrollToIndexCounter = 0;
	private int profileIndex = -1;
	/// <summary>
	/// Leftmost visible column, which scrollToIndex keeps within 0 to columnCount-5.
	/// </summary>
	private int columnIndex = 1;
	/// <summary>
	/// Grows to the largest column passed to addPicture, so after Awake it is 16.
	/// </summary>
	private int columnCount = 7;
		
	#region Unity Lifecycle

	void Awake ()
	{
		// The camera is initialized first because its Center and BottomLeft are read below.
		CameraController cc = Camera.main.GetComponent<CameraController>();
		cc.InitializeCamera();

		addPicture(ProfileManager.PictureEnum.Girl1,1,1);
		addPicture(ProfileManager.PictureEnum.Girl2,2,1);
		addPicture(ProfileManager.PictureEnum.Girl3,3,1);
		addPicture(ProfileManager.PictureEnum.Girl4,4,1);
		addPicture(ProfileManager.PictureEnum.Girl5,5,1);
		addPicture(ProfileManager.PictureEnum.Boy1 ,1,-1);
		addPicture(ProfileManager.PictureEnum.Boy2 ,2,-1);
		addPicture(ProfileManager.PictureEnum.Boy3 ,3,-1);
		addPicture(ProfileManager.PictureEnum.Boy4 ,4,-1);
		addPicture(ProfileManager.PictureEnum.Boy5 ,5,-1);

		addPicture(ProfileManager.PictureEnum.Bug1 ,6,1);
		addPicture(ProfileManager.PictureEnum.Bug2 ,6,-1);
		addPicture(ProfileManager.PictureEnum.Bug3 ,7,1);
		addPicture(ProfileManager.PictureEnum.Bug4 ,7,-1);
		addPicture(ProfileManager.PictureEnum.Bug5 ,8,1);
		addPicture(ProfileManager.PictureEnum.Bug6 ,8,-1);
		addPicture(ProfileManager.PictureEnum.Bug7 ,9,1);
		addPicture(ProfileManager.PictureEnum.Bug8 ,9,-1);
		addPicture(ProfileManager.PictureEnum.Bug9 ,10,1);
		addPicture(ProfileManager.PictureEnum.Bug10 ,10,-1);
		addPicture(ProfileManager.PictureEnum.Bug11 ,11,1);
		addPicture(ProfileManager.PictureEnum.Bug12 ,11,-1);
		addPicture(ProfileManager.PictureEnum.Bug13 ,12,1);
		addPicture(ProfileManager.PictureEnum.Bug14 ,12,-1);
		addPicture(ProfileManager.PictureEnum.Bug15 ,13,1);
		addPicture(ProfileManager.PictureEnum.Bug16 ,13,-1);
		addPicture(ProfileManager.PictureEnum.Bug17 ,14,1);
		addPicture(ProfileManager.PictureEnum.Bug18 ,14,-1);
		addPicture(ProfileManager.PictureEnum.Bug19 ,15,1);
		addPicture(ProfileManager.PictureEnum.Bug20 ,15,-1);
		addPicture(ProfileManager.PictureEnum.Bug21 ,16,1);
		addPicture(ProfileManager.PictureEnum.Default ,16,-1);
			
		Vector3 pos = Pictures.transform.position;
		pos.y = cc.Center.y;
		Pictures.transform.position = pos;
			
		pos = cc.BottomLeft;
		pos.x += 100;
		pos.y += 100;
		pos.z = BackButton.transform.position.z;
		BackButton.transform.position = pos;
	}
		
	/// <summary>
	/// x is a 1-based column and y is 1 for the top row or -1 for the bottom row. For example,
	/// x=1,y=1 gives local position (204.8, 153.6, 0), and x=16 gives an x of 6348.8.
	/// </summary>
	void addPicture(ProfileManager.PictureEnum picture, int x, int y)
	{
		if (columnCount < x)
			columnCount = x;
			
		var go = Instantiate(PicturePrefab) as GameObject;
		go.SetActive(true);
		go.GetComponent<ProfilesPictureController>().Picture = picture;
		// The parent is set before localPosition, so the position is taken relative to Pictures.
		go.transform.parent = Pictures.transform;
		go.renderer.material = ProfileManager.MaterialForPicture(picture);
		go.transform.localPosition = new Vector3(409.6f*(x-0.5f),153.6f*y,0);
	}
		
	/// <summary>
	/// Resets the strip to its first column. The stored index is later passed to EditProfile and
	/// ProfilePictureSet, and it stays -1 until this is called.
	/// </summary>
	public void Select(int profileIndex) {
		Vector3 pos = Pictures.transform.position;
		pos.x = 0;
		Pictures.transform.position = pos;
		columnIndex = 0;
		this.profileIndex = profileIndex;
	}
		
	/// <summary>
	/// These subscriptions are paired with the removals in OnDisable, so the handlers run only
	/// while this object is enabled.
	/// </summary>
	void OnEnable ()
	{
		TouchManager.OnTouchStarted += OnTouchStarted;
		TouchManager.OnBackButton += OnBackButton;
	}
		
	void OnDisable ()
	{
		TouchManager.OnTouchStarted -= OnTouchStarted;
		TouchManager.OnBackButton -= OnBackButton;
	}
		
	public void OnBackButton ()
	{
		Controller.EditProfile(profileIndex);
	}
		
	void OnTouchStarted (TouchManagerTouch touch)
	{
		if (TouchManager.HitsCollider(touch, BackButton.collider)) {
			Camera.main.audio.Play();
			OnBackButton();
			return;
		}
			
		if (!TouchManager.isDragging(Pictures)) {
			// Bumping the counter makes any running scrollToIndex loop exit, so the finger's drag
			// takes over the position.
			scrollToIndexCounter++;
			TouchManagerDrag tmd = TouchManager.drag(touch.id,Pictures);
			tmd.OnDragMoved += ProfilesDragMoved;
			tmd.OnDragDropped += ProfilesDragDropped;
		}
			
	}
	#endregion
		
	/// <summary>
	/// A horizontal move over 50 units is a swipe, worth one column plus one per full item width,
	/// up to 4. For example, d=-900 exceeds 409.6 and 819.2, giving +3 columns. A positive
	/// (rightward) d moves back instead. Smaller moves are hit-tested as a tap on a picture.
	/// </summary>
	void ProfilesDragDropped(TouchManagerTouch touch, TouchManagerDrag drag)
	{
		float itemWidth = 409.6f;
		float d = (touch.lastPosition - touch.startPosition).x;
		if (Mathf.Abs(d) > 50) {
			int change = 1;
			if (Mathf.Abs(d) > itemWidth * 1)
				change++;
			if (Mathf.Abs(d) > itemWidth * 2)
				change++;
			if (Mathf.Abs(d) > itemWidth * 3)
				change++;
			if (d > 0)
				change = -change;
			int index = columnIndex + change;
			StartCoroutine(scrollToIndex(index));
			return;
		}
			
		ProfilesPictureController[] controllers = Pictures.GetComponentsInChildren<ProfilesPictureController>();
		for(int i=0;i<controllers.Length;i++) {
			if (TouchManager.HitsCollider(touch,controllers[i].collider)) {
				Camera.main.audio.Play();
				ProfileManager.PictureEnum picture = controllers[i].Picture;
				ProfileManager.ProfilePictureSet(profileIndex,picture);
				Controller.EditProfile(profileIndex);
				return;
			}
		}
	}
		
	void ProfilesDragMoved (TouchManagerTouch touch, TouchManagerDrag drag)
	{
		Vector3 pos = Pictures.transform.position;
		pos.x = drag.suggestedPosition.x; // ignore the drag y
		Pictures.transform.position = pos;
	}
		
	/// <summary>
	/// Clamps the target column, then eases the strip there over 0.25 seconds. With columnCount 16
	/// the maximum is 11, so the strip ends at x = -4505.6.
	/// </summary>
	IEnumerator scrollToIndex(int columnIndex)
	{
		float itemWidth = 409.6f;
			
		if (columnIndex > columnCount-5)
			columnIndex = columnCount-5;
		if (columnIndex < 0)
			columnIndex = 0;
			
		this.columnIndex = columnIndex;
			
		scrollToIndexCounter++;
		int currentCounter = scrollToIndexCounter;
			
		Vector3 from = Pictures.transform.position;
		Vector3 to = from;
		to.x = -itemWidth*columnIndex;
			
		float time = 0;
		// The loop stops at full time or as soon as another scroll or touch changes the counter.
		while(time < 1 && currentCounter == scrollToIndexCounter) {
			time = Mathf.Clamp01(time + Time.deltaTime / 0.25f);
			Pictures.transform.position = Vector3Easing.easeInOutQuad(from,to,time);
			yield return null;
		}
	}
}
}
