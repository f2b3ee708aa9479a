/*
 * One row of the profile list. Awake localizes the row's edit and sign-in labels, then caches the
 * name text and both button colliders by child path. Callers test a touch against each button
 * through IsSignInTouched and IsEditTouched.
 */
using UnityEngine;
using com.galbevex.toolkit.common;

namespace com.galbevex.toolkit.profiles
{
	public class ProfilesProfileController : MonoBehaviour
	{	
		/// <summary>
		/// Reads and writes the cached TextMesh directly, so it needs Awake to have run first, or
		/// nameText is still null.
		/// </summary>
		public string Name{
			get {
				return nameText.text;
			}
			set {
				nameText.text = value;
			}
		}

		private TextMesh nameText;
		private Collider signinCollider;
		private Collider editCollider;

		private void Awake(){
			Localization.LocalizeGameObject("(profiles)", transform, "EditButton/Text", "EDIT", Color.clear, new Vector2(4f, 4f), 300);
			Localization.LocalizeGameObject("(profiles)", transform, "SignInButton/Text", "SIGN IN", Color.clear, new Vector2(4f, 4f), 300);
			nameText = transform.FindChild("NameText").GetComponent<TextMesh>();
			signinCollider = transform.FindChild("SignInButton").collider;
			editCollider = transform.FindChild("EditButton").collider;
		}

		public bool IsSignInTouched(TouchManagerTouch touch){
			return TouchManager.HitsCollider(touch, signinCollider);
		}

		public bool IsEditTouched(TouchManagerTouch touch){
			return TouchManager.HitsCollider(touch, editCollider);
		}
	}
}
