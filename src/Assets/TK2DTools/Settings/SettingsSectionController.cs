/*
 * Builds a settings section by cloning a hidden option prefab once per SettingsManager play
 * setting. It stacks the clones and then ExistingOptions 150 units apart downward from the
 * prefab's position, and places Bar under the last row. The clones' checkbox controllers are kept
 * so LoadPlaySettings and SavePlaySettings can copy values by index. Both of those do nothing
 * until ConfigurePlaySettings has run.
 */
using UnityEngine;
using com.galbevex.toolkit.common;

namespace com.galbevex.toolkit.settings
{
	public class SettingsSectionController : MonoBehaviour
	{
		public GameObject OptionPrefab;
		public GameObject[] ExistingOptions;
		public GameObject Bar;
		
		private SettingsCheckboxController[] checkboxControllers;
		
		private bool isEnabled = true;
		
		public	bool IsEnabled
		{
			get
			{
				return isEnabled;
			}
			set
			{
				isEnabled = value;
				
				// Children are looked up on each set, so every checkbox controller under this
				// object is included, clones and existing options alike.
				SettingsCheckboxController[] ccs = GetComponentsInChildren<SettingsCheckboxController>();
				foreach (SettingsCheckboxController c in ccs)
					c.IsEnabled = isEnabled;
			} 
		}
		
		public	float Height 
		{
			get
			{
				// Because Bar is placed below the rows, its distance from the section origin
				// serves as the height.
				return Mathf.Abs(Bar.transform.localPosition.y);
			}
		}
	
		public	void ConfigurePlaySettings()
		{
			// The template stays hidden so it never shows as a row itself; each clone is
			// reactivated.
			OptionPrefab.SetActive(false);
			
			Vector3 pos = OptionPrefab.transform.position;
			
			checkboxControllers = new SettingsCheckboxController[SettingsManager.PlaySettingCount];
			for (int x = 0; x < SettingsManager.PlaySettingCount; x++)
			{
				GameObject clone = Instantiate(OptionPrefab) as GameObject;
				clone.SetActive(true);
				
				clone.transform.parent = transform;
			
				clone.name = SettingsManager.PlaySettingName(x);
				checkboxControllers[x] = clone.GetComponent<SettingsCheckboxController>();
				
				clone.transform.position = pos;
				
				TextMesh tm = clone.GetComponentInChildren<TextMesh>();
				Localization.LocalizeTextMesh("(settings)", tm, SettingsManager.PlaySettingName(x), Color.clear, new Vector2(5.0f, 5.0f), 1800.0f);
				
				pos.y -= 150;
			}
			
			for (int x = 0; x < ExistingOptions.Length; x++)
			{
				ExistingOptions[x].transform.position = pos;
				pos.y -= 150;
			}
		
			// Undoes the last 150 step, then drops 95 more. With two settings and one existing
			// option starting at y=0, pos ends at -450, so Bar goes to -395, which is 95 below the
			// last row at -300.
			pos.y += 150 - 95;
			pos.x = Bar.transform.position.x;
			
			Bar.transform.position = pos;
		}
		
		public	void LoadPlaySettings()
		{
			if (checkboxControllers != null)
			{
				for (int x = 0; x < checkboxControllers.Length; x++)
				{
					// Index x lines up with the SettingsManager index because the clones were
					// created in that order.
					checkboxControllers[x].IsChecked = SettingsManager.PlaySettingValueGet(x);
				}				
			}		
		}
		
		public	void SavePlaySettings()
		{
			if (checkboxControllers != null)
			{
				for (int x = 0; x < checkboxControllers.Length; x++)
				{
					SettingsManager.PlaySettingValueSet(x, checkboxControllers[x].IsChecked);
				}				
			}
		}
	}	  
}   
