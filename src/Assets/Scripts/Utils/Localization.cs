/*
 * Loads a table of translated strings from a text resource named by the language code, and uses it
 * to translate text, resource paths and TextMesh components. Nothing is loaded until first needed:
 * every accessor and translation method checks currentLanguage and, if it is null, calls
 * LoadLanguage(). That call picks the language from the saved setting, the device language or
 * English, and falls back to English when the chosen table is missing. A translation looks up
 * prefix + text and returns the text unchanged when the key is absent. All state is static and
 * shared by every caller.
 */
using UnityEngine;
using System; 
using System.Collections.Generic;

public static class Localization {

	/// <summary>
	/// When true, LoadLanguage() ignores both the device and the saved language and loads English.
	/// </summary>
	private static bool forceEN = false; 
	/// <summary>
	/// Lowercase code of the loaded table. It is null before the first load, and also after a load
	/// that found no resource; in both cases every lazy accessor calls LoadLanguage() again.
	/// </summary>
	private static string currentLanguage = null;
	/// <summary>
	/// Keys and translated values parsed from the current language's text asset; cleared at the
	/// start of each LoadLanguage(string) call.
	/// </summary>
	private static Dictionary<String, String> stringDictionary = new Dictionary<String, String>();
	
	/// <summary>
	/// Set only by a successful load, so it keeps its previous value when a load fails.
	/// </summary>
	private static bool isEnglish = false;
	public static bool IsEnglish {
		get {
			if (currentLanguage == null) {
				LoadLanguage();
			}
			return isEnglish;
		}
	}
	
	public static string LanguageCode {
		get {
			if (currentLanguage == null) {
				LoadLanguage();
			}
			return currentLanguage;
		}
	}
		
	/// <summary>
	/// Maps a two-letter code to a display name, ignoring case, e.g. "DE" gives "Deutsch". A null
	/// or unlisted code gives the empty string. It covers the same codes that DeviceLanguageCode
	/// can return.
	/// </summary>
	public static string LanguageName(string languageCode) {
		string languageName = string.Empty;
		if (languageCode != null) {
			if (languageCode.ToLower()=="ru")
				return "Russian";
			else if (languageCode.ToLower()=="ko")
				return "Korean";
			else if (languageCode.ToLower()=="ja")
				return "Japanese";
			else if (languageCode.ToLower()=="da")
				return "Dansk";
			else if (languageCode.ToLower()=="de")
				return "Deutsch";
			else if (languageCode.ToLower()=="en")
				return "English";
			else if (languageCode.ToLower()=="es")
				return "Espanol";
			else if (languageCode.ToLower()=="fr")
				return "Francais";
			else if (languageCode.ToLower()=="it")
				return "Italiano";
			else if (languageCode.ToLower()=="nl")
				return "Nederlands";
			else if (languageCode.ToLower()=="pt")
				return "Portuguese";
			else if (languageCode.ToLower()=="sv")
				return "Svenska";
			else if (languageCode.ToLower()=="zh")
				return "Chinese";
		} 
		return languageName;
	}
	
	/// <summary>
	/// Converts Unity's system language to one of the codes LanguageName knows. Any other language
	/// gives null, which LoadLanguage() replaces with English.
	/// </summary>
	public static string DeviceLanguageCode { 
		get {
			switch (Application.systemLanguage) {
			case SystemLanguage.Russian:
				return "ru";
			
			case SystemLanguage.Korean:
				return "ko";
				
			case SystemLanguage.Japanese:
				return "ja";
			
			case SystemLanguage.Chinese:
				return "zh";

			case SystemLanguage.Danish:
				return "da";

			case SystemLanguage.Dutch:
				return "nl";
			
			case SystemLanguage.English:
				return "en";

			case SystemLanguage.French:
				return "fr";
					
			case SystemLanguage.German:
				return "de";
				
			case SystemLanguage.Italian:
				return "it"; 
				
			case SystemLanguage.Portuguese:
				return "pt";
				
			case SystemLanguage.Spanish:
				return "es";

			case SystemLanguage.Swedish:
				return "sv";

			default:
				break;
			}
		return null;
		}
	}

	/// <summary>
	/// Parses a text asset from Resources whose name is the lowercased code. A null code does
	/// nothing and keeps the current table. A missing asset leaves the table empty and
	/// currentLanguage null, which is how the no-argument overload detects failure.
	/// </summary>
	public static void  LoadLanguage(string languageCode) {
		if (languageCode == null) {
			return;
		}
		
		languageCode = languageCode.ToLower();
		
		// The reset happens before the asset is looked up, so even a failed load drops the
		// previous language.
		stringDictionary.Clear();
		currentLanguage = null;
		
		TextAsset textAsset = Resources.Load(languageCode) as TextAsset;
		if (textAsset != null) {
			string data = textAsset.text;
			// Carriage returns become newlines and empty entries are dropped, so CRLF, CR and LF
			// files all split into one entry per line.
			data = data.Replace("\r","\n");
			string[] dataLines = data.Split(new string[]{"\n"}, StringSplitOptions.RemoveEmptyEntries);
			
			foreach (string dataLine in dataLines) {
				string dataLineTrimmed = dataLine.Trim();
				// Only lines starting with a quote are entries; every other line is skipped.
				if (dataLineTrimmed.StartsWith("\"")) {
					string key = null;
					string value = null;
					
					// Fast path for a line with exactly one '=': "Play" = "Jouer"; gives key Play
					// and value Jouer.
					string[] split = dataLineTrimmed.Split(new char[] {'='});
					if (split.Length == 2) {
						key = extractQuotedString(split[0]);
						value = extractQuotedString(split[1]);
					} else {
						// A value containing '=', or a line with no '=', lands here. Spaces after
						// every quote are collapsed so the separator becomes "= and the line is
						// split only there. Example: "A" = "x=y"; becomes "A"= "x=y"; and splits
						// into "A and "x=y";, giving key A and value x=y. This also removes spaces
						// that follow a quote inside the value.
						while (dataLineTrimmed.Contains("\" ")) {
							dataLineTrimmed = dataLineTrimmed.Replace("\" ","\"");
						}
						split = dataLineTrimmed.Split(new string[] {"\"="}, StringSplitOptions.None);
						if (split.Length == 2) {
							key = extractQuotedString(split[0]);
							value = extractQuotedString(split[1]);					
						}
					}
					
					// Lines that still don't split into two parts are dropped; a repeated key
					// keeps the last value read.
					if (key != null && value != null) {
						stringDictionary[key] = value;
					}
				}
			}
			
			// Reached whenever the asset exists, even if no line parsed.
			currentLanguage = languageCode;
			isEnglish = languageCode == "en";
		}
	}
	
	/// <summary>
	/// Trims whitespace, then strips at most one leading quote, one trailing semicolon and one
	/// trailing quote, in that order, so "Jouer"; gives Jouer.
	/// </summary>
	private static string extractQuotedString(string v) {
		v = v.Trim();
		if (v.StartsWith("\"")) {
			v = v.Substring(1);
		}
		if (v.EndsWith(";")) {
			v = v.Substring(0,v.Length-1);
		}
		if (v.EndsWith ("\"")) {
			v = v.Substring(0,v.Length-1);
		}
		return v;
	}

	/// <summary>
	/// Chooses the code by priority. The device language comes first, with English when it is
	/// unmapped; a non-empty saved SettingsManager.Language overrides it, and forceEN overrides
	/// both. If that table is missing it retries with English; if English is missing too,
	/// currentLanguage stays null.
	/// </summary>
	public static void  LoadLanguage() {
				
		string languageCode = DeviceLanguageCode;
		if (languageCode == null) {
			languageCode = "en";
		}
		
		
		string savedLanguage = SettingsManager.Language;
		if (savedLanguage == string.Empty) {
			savedLanguage = null;
		}
		
		if (savedLanguage != null) {
			languageCode = savedLanguage;
		}
		
		if (forceEN)
			languageCode = "en";
		LoadLanguage(languageCode);
		if (currentLanguage == null) {
			LoadLanguage("en");
		}
	}

	/// <summary>
	/// Looks up prefix + text: prefix "menu_" with text "Play" looks up "menu_Play". A missing key
	/// returns text without the prefix. With prefix and text both null the key is null, which
	/// Dictionary rejects with an exception.
	/// </summary>
	public static string LocalizedString(string prefix, string text) {		
		if (currentLanguage == null) {
			LoadLanguage();
		}	
		string key = text;
		if (prefix != null) {
			key = prefix + key;
		}
				
		if (!stringDictionary.ContainsKey(key)) {
			return text; 
		}
		return stringDictionary[key]; 
	}

	public static string LocalizedString(string text) {
		return LocalizedString(null,text);
	}
	
	/// <summary>
	/// Builds a Resources path with the language as folder, e.g. "fr" and "Logo" give "fr/Logo".
	/// </summary>
	public static string LanguageResource(string language, string name) {
		return language + "/" + name;
	}
	
	/// <summary>
	/// The table may map a resource name to another name; otherwise the name is kept. The result is
	/// placed under the current language's folder.
	/// </summary>
	public static string LocalizedResource(string name) {		
		if (currentLanguage == null) {
			LoadLanguage();
		}
		
		string localizedName = null;
		if (stringDictionary.ContainsKey(name)) {
			localizedName = stringDictionary[name];
		}
		if (localizedName == null) {
			localizedName = name;
		}
		return LanguageResource(currentLanguage,localizedName);
	}
	
	/// <summary>
	/// Non-English text gets the shared "LocalizedFont" and "LocalizedFontMaterial" from Resources,
	/// loaded again on every call. English keeps its font and gets only the lookup. A null text
	/// means the mesh's current text is used as the key.
	/// </summary>
	public static void LocalizeTextMesh(string prefix, TextMesh textMesh, string text, Color nonEnglishColor, Vector2 nonEnglishScale, float maxWidth) {
		if (currentLanguage == null) {
			LoadLanguage();
		}
		if (!isEnglish) {
			
			// Read before the material is replaced, so passing Color.clear as nonEnglishColor
			// restores this color on the new material.
			Color originalColor = textMesh.renderer.material.color;
			
			Font localFont = Resources.Load("LocalizedFont") as Font;
			Material material = Resources.Load("LocalizedFontMaterial") as Material;
			textMesh.font = localFont;
			textMesh.renderer.material = material;
				
			string localTextKey = text;
			if (localTextKey == null) {
				localTextKey = textMesh.text;
			}
			textMesh.text = LocalizedString(prefix, localTextKey);
			
			if (nonEnglishColor.Equals(Color.clear)) {
				textMesh.renderer.material.color = originalColor;
			} else {
				textMesh.renderer.material.color = nonEnglishColor;
			}
			
			// Overwrites the scale rather than multiplying it, with z fixed at 1.
			textMesh.transform.localScale = new Vector3(nonEnglishScale.x,nonEnglishScale.y,1);
		} else {
			string localTextKey = text;
			if (localTextKey == null) {
				localTextKey = textMesh.text;
			}
			textMesh.text = LocalizedString(prefix, localTextKey);
		}
		
		// Shrinking runs after the scale is set, because ShrinkToFit multiplies the current scale;
		// a zero or negative maxWidth skips it.
		if (maxWidth > 0) {
			ShrinkToFit(textMesh, maxWidth);
		}
	}
	
	public static void LocalizeTextMesh(TextMesh textMesh, string text, Color nonEnglishColor, Vector2 nonEnglishScale, float maxWidth) {
		LocalizeTextMesh(null, textMesh, text, nonEnglishColor, nonEnglishScale, maxWidth);
	}

	/// <summary>
	/// Same steps as LocalizeTextMesh, but the text is shown without a table lookup, so prefix has
	/// no effect.
	/// </summary>
	public static void LocalizeTextMeshAsIs(string prefix, TextMesh textMesh, string text, Color nonEnglishColor, Vector2 nonEnglishScale, float maxWidth) {
		if (currentLanguage == null) {
			LoadLanguage();
		}
		if (!isEnglish) {
			
			Color originalColor = textMesh.renderer.material.color;
			
			Font localFont = Resources.Load("LocalizedFont") as Font;
			Material material = Resources.Load("LocalizedFontMaterial") as Material;
			textMesh.font = localFont;
			textMesh.renderer.material = material;
			if (text == null) {
				text = textMesh.text;
			}
			textMesh.text = text;
			
			if (nonEnglishColor.Equals(Color.clear)) {
				textMesh.renderer.material.color = originalColor;
			} else {
				textMesh.renderer.material.color = nonEnglishColor;
			}
			
			textMesh.transform.localScale = new Vector3(nonEnglishScale.x,nonEnglishScale.y,1);
		} else {
			if (text == null) {
				text = textMesh.text;
			}
			textMesh.text = text;
		}
		
		if (maxWidth > 0) {
			ShrinkToFit(textMesh, maxWidth);
		}
	}
	
	public static void LocalizeTextMeshAsIs(TextMesh textMesh, string text, Color nonEnglishColor, Vector2 nonEnglishScale, float maxWidth) {
		LocalizeTextMeshAsIs(null, textMesh, text, nonEnglishColor, nonEnglishScale, maxWidth);
	}
	
	/// <summary>
	/// maxWidth 0 means no shrinking.
	/// </summary>
	public static void LocalizeTextMesh(TextMesh textMesh, string text, Color nonEnglishColor, Vector2 nonEnglishScale) {
		LocalizeTextMesh(null, textMesh, text, nonEnglishColor, nonEnglishScale, 0);
	}
	
	/// <summary>
	/// Passes null text and Color.clear, so the mesh's own text becomes the key and its color is
	/// kept.
	/// </summary>
	public static void LocalizeGameObject(string gameObjectName, Vector2 nonEnglishScale, float maxWidth) {
		LocalizeGameObject(gameObjectName,null, Color.clear , nonEnglishScale, maxWidth);
	}
	
	public static void LocalizeGameObject(string gameObjectName, string text, Color nonEnglishColor, Vector2 nonEnglishScale) {
		LocalizeGameObject(null, gameObjectName,text,nonEnglishColor,nonEnglishScale, 0);
	}
	
	public static void LocalizeGameObject(string prefix, string gameObjectName, Vector2 nonEnglishScale, float maxWidth) {
		LocalizeGameObject(prefix, gameObjectName, null, Color.clear, nonEnglishScale, maxWidth);
	}
	
	public static void LocalizeGameObject(string gameObjectName, string text, Color nonEnglishColor, Vector2 nonEnglishScale, float maxWidth) {
		LocalizeGameObject(null, gameObjectName,text,nonEnglishColor,nonEnglishScale, maxWidth);
	}
	
	/// <summary>
	/// Finds the object by name in the scene; nothing happens if it is missing or has no TextMesh.
	/// </summary>
	public static void LocalizeGameObject(string prefix, string gameObjectName, string text, Color nonEnglishColor, Vector2 nonEnglishScale, float maxWidth) {
		GameObject gameObject = GameObject.Find(gameObjectName);
		if (gameObject != null) {
			TextMesh textMesh = gameObject.GetComponent<TextMesh>();
			if (textMesh != null) {
				LocalizeTextMesh(prefix, textMesh,text,nonEnglishColor,nonEnglishScale, maxWidth);
			}
		}
	}
	
	/// <summary>
	/// prefix isn't passed on; the as-is path never uses it.
	/// </summary>
	public static void LocalizeGameObjectAsIs(string prefix, string gameObjectName, string text, Color nonEnglishColor, Vector2 nonEnglishScale, float maxWidth) {
		GameObject gameObject = GameObject.Find(gameObjectName);
		if (gameObject != null) {
			TextMesh textMesh = gameObject.GetComponent<TextMesh>();
			if (textMesh != null) {
				LocalizeTextMeshAsIs(textMesh,text,nonEnglishColor,nonEnglishScale, maxWidth);
			}
		}
	}	

	public static void LocalizeGameObjectAsIs(string gameObjectName, string text, Color nonEnglishColor, Vector2 nonEnglishScale, float maxWidth) {
		LocalizeGameObjectAsIs(null, gameObjectName,text,nonEnglishColor,nonEnglishScale, maxWidth);
	}		

	public static void LocalizeGameObject(string prefix, Transform parent, string gameObjectName, string text, Color nonEnglishColor, Vector2 nonEnglishScale) {
		LocalizeGameObject(prefix, parent, gameObjectName,text,nonEnglishColor,nonEnglishScale,0);
	}
	
	public static void LocalizeGameObject(string prefix, Transform parent, string gameObjectName, Color nonEnglishColor, Vector2 nonEnglishScale, float maxWidth) {
		LocalizeGameObject(prefix, parent, gameObjectName, null, nonEnglishColor, nonEnglishScale, maxWidth);
	}
	
	/// <summary>
	/// Looks the name up under parent instead of the whole scene. A null text is replaced by the
	/// mesh's text before the call.
	/// </summary>
	public static void LocalizeGameObject(string prefix, Transform parent, string gameObjectName, string text, Color nonEnglishColor, Vector2 nonEnglishScale, float maxWidth) {
		Transform transform = parent.FindChild(gameObjectName);
		if (transform != null) {
			TextMesh textMesh = transform.GetComponent<TextMesh>();
			if (textMesh != null) {
				if (text == null) {
					text = textMesh.text;
				}
				LocalizeTextMesh(prefix, textMesh,text,nonEnglishColor,nonEnglishScale,maxWidth);
			}
		}
	}
	

	/// <summary>
	/// Measures the width of the renderer's world-space bounds and scales all three axes by
	/// maxWidth / width, so it only ever shrinks. Example: a width of 300 with maxWidth 200
	/// multiplies the scale by about 0.667.
	/// </summary>
	public static void ShrinkToFit(TextMesh textMesh, float maxWidth) {
		float extents = textMesh.renderer.bounds.size.x;
		if (extents > maxWidth && extents > 0 && maxWidth != 0) {		
			float scale = maxWidth / extents;
			textMesh.transform.localScale *= scale;
		}
	}
	
	/// <summary>
	/// Same as ShrinkToFit, but measured on the height.
	/// </summary>
	public static void ShrinkToFitY(TextMesh textMesh, float maxHeight) {
		float extents = textMesh.renderer.bounds.size.y;
		if (extents > maxHeight && extents > 0 && maxHeight != 0) {		
			float scale = maxHeight / extents;
			textMesh.transform.localScale *= scale;
		}
	}
	
	/// <summary>
	/// Width is fitted first. Because the scale is uniform, the height check sees the already
	/// reduced size: 300×120 with limits 200 and 100 becomes 200×80 and is left there.
	/// </summary>
	public static void ShrinkToFit(string gameObjectName, float maxWidth, float maxHeight) {
		GameObject gameObject = GameObject.Find(gameObjectName);
		if (gameObject != null) {
			TextMesh textMesh = gameObject.GetComponent<TextMesh>();
			if (textMesh != null) {
				ShrinkToFit(textMesh, maxWidth);
				ShrinkToFitY(textMesh, maxHeight);
			}
		}
	}
}
