/*
 * Graphics page that edits four settings held in tmpSetting by cycling buttons: quality level,
 * texture limit, antialiasing and anisotropic filtering. The settings are stored under Graphics0
 * to Graphics3 and applied to QualitySettings. getValue and setValue convert between these small
 * indices and the live Unity values. The static save records the live values, and load applies the
 * stored ones.
 */
using UnityEngine;

public class csGraphicsPage : csMobileHelper
{
	public enum Options {TextureLimit, AntiAlising, Anisotropic};

	public csMsText[] msGrps;
	public csMsText[] txtDisplay;

	/// <summary>
	/// Holds the number of values each button cycles through; orgSetting gives, for each quality
	/// level, the matching defaults for the other three settings.
	/// </summary>
	int[] settingMax = new int[]{6, 3, 4, 3};
	int[] tmpSetting = new int[]{3, 0, 0, 0};
	int[,] orgSetting = new int[,]{{0, 0, 0, 0}, {1,1,0,0}, {2,0,0,0}, {3,0,0,0}, {4,0,1,1}, {5,0,2,2}};

	bool bDirty = true;

	public void Awake()
	{
		for(int idx = 0 ; idx < 4 ; idx++)
		{
			// A missing key falls back to the current live value.
			tmpSetting[idx] = PlayerPrefs.GetInt("Graphics" + idx, getValue(idx));
		}
	}

	public void Update()
	{
		if(bDirty)
		{
			string[] options = csText.get(csText.Type.OPT_GRAPHICS).Split('\n');
			for(int idx = 0 ; idx < msGrps.Length ; idx++)
			{
				// Each line of OPT_GRAPHICS is a label, then '\b', then '/'-separated value names
				// indexed by the current setting.
				string[] option = options[idx].Split('\b');
				msGrps[idx].UpdateText(option[0]);

				string[] values = option[1].Split('/');
				if(values != null)
				{
					txtDisplay[idx].UpdateText(values[tmpSetting[idx]]);
				}
			}
			bDirty = false;
		}
	}

	static int getValue(int i)
	{
		int v = 0;
		switch(i)
		{
		case 0:
			v = QualitySettings.GetQualityLevel();
			break;
		case 1:
			v = QualitySettings.masterTextureLimit;
			break;
		case 2:
			if(QualitySettings.antiAliasing > 0)
				v = (int)(Mathf.Log(QualitySettings.antiAliasing) / Mathf.Log(2f));
			break;
		case 3:
			switch(QualitySettings.anisotropicFiltering)
			{
			case AnisotropicFiltering.Disable:
				v = 0;
				break;
			case AnisotropicFiltering.Enable:
				v = 1;
				break;
			case AnisotropicFiltering.ForceEnable:
				v = 2;
				break;
			}
			break;
		}
		return v;
	}

	static void setValue(int index, int v)
	{
		switch(index)
		{
		case 0:
			QualitySettings.SetQualityLevel(v);
			// Quality levels 0 and 1 use a longer physics step: 0.03 seconds instead of 0.02.
			Time.fixedDeltaTime = v < 2 ? 0.03f : 0.02f;
			break;
		case 1:
			QualitySettings.masterTextureLimit = v % 3;
			break;
		case 2:
			v = v % 4;
			if(v > 0)
				v = (int)Mathf.Pow(2f, v);
			QualitySettings.antiAliasing = v;
			break;

		case 3:
			switch (v % 3)
			{
			case 0:
				QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;	break;
			case 1:
				QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;		break;
			case 2:
				QualitySettings.anisotropicFiltering = AnisotropicFiltering.ForceEnable;break;
			}
			break;
		}
	}
	public static void save()
	{
		for(int i = 0; i < 4 ; i++)
		{
			PlayerPrefs.SetInt("Graphics" + i, getValue(i));
		}
		PlayerPrefs.Save();
	}
	
	public static void load()
	{
		for(int i = 0; i < 4 ; i++)
		{
			setValue(i, PlayerPrefs.GetInt("Graphics" + i, getValue(i)));
		}
	}
	
	void Apply(bool bNow)
	{
		for(int i = 0; i < 4 ; i++)
		{
			PlayerPrefs.SetInt("Graphics" + i, tmpSetting[i]);
		}
		PlayerPrefs.Save();
		
		for(int i = 0; i < 4 ; i++)
		{
			// Antialiasing alone waits for the restart when not applied now.
			if(bNow || i != 2)
				setValue(i, tmpSetting[i]);
		}
	}

	public override bool OnClick(int idButton, object param)
	{
		switch(idButton)
		{
		case 299:
			// A changed antialiasing value is saved but held back, and the player is told to
			// restart; otherwise every setting applies immediately.
			if(tmpSetting[2] != getValue(2))
			{
				Apply(false);
				csDialog.Create(null, Vector3.zero, csText.get(csText.Type.GARAGE_WARN), csText.get(csText.Type.OPT_RESTART_INFO), csText.get(csText.Type.OK), 
					(int _result)=>
				{
					return false;
				});
			}
			else	Apply(true);
			break;

		default:
			if (200 <= idButton && idButton < 299)
			{
				int index = idButton - 200;
				// Example: quality 3 steps to 4 (of 6 levels), and the other settings then take
				// row 4 of orgSetting: texture limit 0, antialiasing 1, anisotropic 1.
				tmpSetting[index] = (tmpSetting[index] + 1) % settingMax[index];
				if(index == 0)
				{
					index = 1;
					for(; index < 4; index ++)
					{
						tmpSetting[index] = orgSetting[tmpSetting[0], index];
					}
				}
				bDirty = true;
			}
			break;
		}
		bDirty = true;
		return true;
	}
}
