using UnityEngine;

/// <summary>
/// The player's options (SETTINGS): a toggle for each setting that ConfigController saves and one
/// for the sound, set to the current values when the window opens. A change applies at once; the
/// settings are saved as the window closes.
/// </summary>
public class SettingsWindow : ModalWindow
{
	public UIToggle cbMetric;
	public UIToggle cbAttractCam;
	public UIToggle cbKOTSFlag;
	public UIToggle cbGraphicsAuto;
	public UIToggle cbShareCatches;
	public UIToggle cbShareQuests;
	public UIToggle cbVibrate;
	public UIToggle cbRecordVideo;
	public UIToggle cbSound;

	public override void OnShow(int[] param)
	{
		ConfigController cc = ConfigController.GetInstance();
		cbMetric.value = cc.isMetricSystem;
		cbAttractCam.value = cc.isFreeAttractCam;
		cbKOTSFlag.value = cc.showKOTSFlag;
		cbGraphicsAuto.value = cc.graphicsAuto;
		cbShareCatches.value = cc.shareCatches;
		cbShareQuests.value = cc.shareQuests;
		cbVibrate.value = cc.canVibrate;
		cbRecordVideo.value = cc.RecordCatchVideo;
		cbSound.value = !AudioController.GetInstance().mute;
	}

	/// <summary>
	/// Each toggle's onChange, also run as a toggle starts with the value that OnShow gave it.
	/// </summary>
	public void OnToggle()
	{
		ConfigController cc = ConfigController.GetInstance();
		UIToggle toggle = UIToggle.current;
		if (toggle == cbMetric) cc.isMetricSystem = toggle.value;
		else if (toggle == cbAttractCam) cc.isFreeAttractCam = toggle.value;
		else if (toggle == cbKOTSFlag) cc.showKOTSFlag = toggle.value;
		else if (toggle == cbGraphicsAuto) cc.graphicsAuto = toggle.value;
		else if (toggle == cbShareCatches) cc.shareCatches = toggle.value;
		else if (toggle == cbShareQuests) cc.shareQuests = toggle.value;
		else if (toggle == cbVibrate) cc.canVibrate = toggle.value;
		else if (toggle == cbRecordVideo) cc.RecordCatchVideo = toggle.value;
		else if (toggle == cbSound) AudioController.GetInstance().mute = !toggle.value;
	}

	public override void OnHide()
	{
		ConfigController.GetInstance().SaveSettings();
	}
}
