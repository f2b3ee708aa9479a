/*
 * Tags an object with one ProfileManager.PictureEnum value through a public field.
 */
using UnityEngine;
using com.galbevex.toolkit.common;

namespace com.galbevex.toolkit.profiles
{
	public class ProfilesPictureController : MonoBehaviour
	{	
		public ProfileManager.PictureEnum Picture;
	}
}
