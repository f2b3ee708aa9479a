/*
 * Decides a render quality level from the user's quality setting, and falls back to automatic
 * detection from memory and measured frame rate. Both the setting and the level are cached in
 * statics after the first read, until Invalidate clears them. Setting DeviceFrameRate stores the
 * rate and invalidates, so the next read recomputes. The shadow flags are derived from the cached
 * level.
 */
using UnityEngine;

public class QualityController
{
    public enum QualityLevelEnum
    {
        Good,
        Better,
        Best,
        UninitializedLevel
    };
    
    const float kMinFrameRateForBest = 45f;
    const float kLowEndMemoryThreshold = 500f;
    
    private static SettingsManager.QualitySettingEnum qualitySetting = SettingsManager.QualitySettingEnum.UninitializedSetting;
    private static QualityLevelEnum qualityLevel = QualityLevelEnum.UninitializedLevel;

    public static void Invalidate()
    {
        qualitySetting = SettingsManager.QualitySettingEnum.UninitializedSetting;
        qualityLevel = QualityLevelEnum.UninitializedLevel;
    }

    public static QualityLevelEnum QualityLevel 
    {
        get {
            // Any setting other than Good, Better or Best falls through to automatic detection.
            if (qualityLevel == QualityLevelEnum.UninitializedLevel) {
                if (qualitySetting == SettingsManager.QualitySettingEnum.UninitializedSetting) {
                    qualitySetting = SettingsManager.QualitySetting;
                }
                if (qualitySetting == SettingsManager.QualitySettingEnum.Good) {
                    qualityLevel = QualityLevelEnum.Good;
                } else if (qualitySetting == SettingsManager.QualitySettingEnum.Better) {
                    qualityLevel = QualityLevelEnum.Better;
                } else if (qualitySetting == SettingsManager.QualitySettingEnum.Best) {
                    qualityLevel = QualityLevelEnum.Best;
                } else {
                    qualityLevel = AutomaticQualityLevel;
                }
            }
            return qualityLevel;
        }
    }
    
    public static QualityLevelEnum AutomaticQualityLevel
    {
        get {
            // systemMemorySize is reported in megabytes; 500 MB or less gives Good whatever the
            // frame rate.
            if (SystemInfo.systemMemorySize <= kLowEndMemoryThreshold) {
                return QualityLevelEnum.Good;
            }
            // A rate of 0 or below counts as not measured and does not block Best: 30 gives
            // Better, while 50 or 0 gives Best.
            if (DeviceFrameRate > 0f && DeviceFrameRate < kMinFrameRateForBest) {
                return QualityLevelEnum.Better;
            }
            return QualityLevelEnum.Best;
        }
    }
    
    public static bool EnableShadows {
        // Shadows are on for Better and Best; the shadow layer is on for Best only.
        get { return QualityLevel == QualityLevelEnum.Best || QualityLevel == QualityLevelEnum.Better; }
    }
    
    public static bool EnableShadowLayer {
        get { return QualityLevel == QualityLevelEnum.Best; }
    }

    public static float DeviceFrameRate {
        get { return SettingsManager.QualityFrameRate; }
		
		set { 
			SettingsManager.QualityFrameRate = value;
			Invalidate();
		}
    }
}
