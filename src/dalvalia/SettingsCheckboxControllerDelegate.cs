/*
 * Callback contract notified when a settings checkbox changes state.
 */
namespace com.galbevex.toolkit.settings {
	public interface SettingsCheckboxControllerDelegate {
		void CheckboxChanged(SettingsCheckboxController checkbox);
	}
}
