/*
 * Runs the start-up screen. On the first launch it seeds default settings and the sys_fs flag,
 * then records SignFor in gSys.Info.BackLink. It waits for the WsLogoController to report done, or
 * for 20 seconds. It then loads the policy scene, the tutorial loader or the standard loader,
 * depending on which PlayerPrefs keys exist.
 */
using UnityEngine;

public class TeaserController : MonoBehaviour
{
	public enum SignData : int { Unsigned = 0, GooglePlay = 1, SlideMe = 2 }
	
	public SignData SignFor;
	
	bool logoUnavailable = false;
	
	bool tutorialOk { get { return PlayerPrefs.HasKey("sys_tut_ok"); } }
	bool policyOk { get { return PlayerPrefs.HasKey("sys_policy_ok"); } }
	
	float tStarted;
	WsLogoController wl = null;
	
	// Use this for initialization
	void Start ()
	{
		// firstly, check prefs
		if(!PlayerPrefs.HasKey("sys_fs"))
		{
			// systemMemorySize is in megabytes, so 600 MB or less stores 0.
			PlayerPrefs.SetInt("sys_ram", SystemInfo.systemMemorySize <= 600 ? 0 : 1);
			gSys.Settings.MusicMenu = true;
			gSys.Settings.MusicGame = true;
			gSys.Settings.RearView = true;
			gSys.Settings.AutoDeturn = false;
			gSys.Settings.LegacyViewSwitch = true;
			gSys.Settings.Steering = 0;
			// High needs RamOk and SizeMul above 2, Medium needs only RamOk, and anything else
			// gets Low.
			gSys.Settings.Quality = (gSys.Info.RamOk && gSys.Info.SizeMul > 2.0f) ? QualityStage.High : (gSys.Info.RamOk ? QualityStage.Medium : QualityStage.Low);
			gSys.Settings.sTone = gSys.Settings.Quality == QualityStage.High;
			string g = gEncrypt.ACCAH;	// THIS MUST BE HERE! OR NO SAVE, WILL FSYNC KEYS
			PlayerPrefs.SetInt("sys_fs", 1);
		}
		gSys.Info.BackLink = (int)SignFor;
		wl = GetComponent<WsLogoController>();
		if(wl == null)
		{
			logoUnavailable = true;
		}
		tStarted = Time.time;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// The logoUnavailable check short-circuits before wl.done, so a missing controller is
		// never dereferenced.
		if((logoUnavailable || wl.done) || Time.time - tStarted > 20.0f)
		{
			if(policyOk)
			{
				if(tutorialOk)
				{
					Application.LoadLevel("loader_s");
				}
				else
				{
					Application.LoadLevel("loader_t");
				}
			}
			else
			{
				Application.LoadLevel("policy");
			}
		}
	}
}
