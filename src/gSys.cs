/*
 * Static hub of shared game helpers. Images fetched by WWW pass through ToAdCache, which writes a
 * JPG named by a five-character tag taken from the URL into the persistent data folder.
 * FromAdCache reads that tag back into a texture. Stats calls read the current car and mission
 * from LoadInfo and fire requests through wsBackgroundRequest. Settings and Info wrap PlayerPrefs
 * keys and screen metrics, while LoadInfo keeps per-session values in static fields only.
 */
using UnityEngine;
using System.IO;
using System.Globalization;

public static class gSys
{
	#region AdCache

	/// <summary>
	/// Returns the cached image only when it is wider than 100 pixels. A missing file, an unusable
	/// tag or a load exception ends in a fresh 2x2 texture instead, so callers never get null.
	/// </summary>
	public static Texture2D FromAdCache(string url)
	{
		string location = urlToFileTag(url);
		Texture2D result = null;
		
		try
		{
			result = fromPhysicalCache(location);
		}
		catch(System.Exception ex)
		{
			Debug.Log("[AdCache]: Catched fromPhysicalCache() error:+\n<ex> " + ex + " </ex>");
		}
		
		if (result && result.width > 100) return result;
		if (result) Object.Destroy(result);
		return new Texture2D(2,2);
	}

	/// <summary>
	/// Errors from reading the download or writing files are logged and swallowed, so callers are
	/// never interrupted.
	/// </summary>
	public static void ToAdCache(WWW webFile)
	{
		try
		{
			toPhysicalCache(webFile);
		}
		catch(System.Exception ex)
		{
			Debug.Log("[AdCache]: Catched toPhysicalCache() error:+\n<ex> " + ex + " </ex>");
		}
	}

	/// <summary>
	/// Keeps only the last path segment and strips 'wsha_' and '.jpg' from it, so a URL ending in
	/// 'wsha_ab12c.jpg' gives 'ab12c'. A segment lacking either marker gives an empty tag, which
	/// both cache paths reject by requiring length 5.
	/// </summary>
	static string urlToFileTag(string url)
	{
		string tag = string.Empty;
		string[] splitted = url.Split('/');
		
		if (splitted.Length > 0)
		{
			tag = splitted[splitted.Length-1];
		}
		
		if (tag.Contains("wsha_") && tag.Contains(".jpg"))
		{
			tag = tag.Replace("wsha_", string.Empty);
			tag = tag.Replace(".jpg", string.Empty);
		}
		else
		{
			tag = string.Empty;
		}
		
		return tag;
	}

	/// <summary>
	/// The 2x2 starting texture is returned unchanged unless the tag has five characters and the
	/// file exists; in that case LoadImage replaces its contents with the stored image.
	/// </summary>
	static Texture2D fromPhysicalCache(string fileTag)
	{
		string path = Application.persistentDataPath;
		string file = path + "/" + fileTag + ".jpg";
		Texture2D output = new Texture2D(2, 2);
		
		// Check Data -------------------------------------------------------
		if (fileTag.Length == 5 && Directory.Exists(path) && File.Exists(file))
		{
			output.LoadImage(File.ReadAllBytes(file));
		}
		
		return output;
	}

	/// <summary>
	/// Stores the downloaded texture under its URL tag after checking the existing tags, the image
	/// dimensions and the encoded byte size.
	/// </summary>
	static void toPhysicalCache(WWW loadedFile)
	{
		string path = Application.persistentDataPath;
		string fileTag = urlToFileTag(loadedFile.url);
		
		// Check Loaded File & Directory ------------------------------------
		if (fileTag.Length == 5 && Directory.Exists(path))
		{
			bool storeIt = true;
			string duplicateIn = string.Empty;
			Texture2D srcFile = loadedFile.texture;

			// Check Filetag Duplicate --------------------------------------
			string[] storedFiles = Directory.GetFiles(path, @"*.jpg", SearchOption.TopDirectoryOnly);
			// GetFiles returns full paths, so each is cut to its last nine characters, lowercased
			// and stripped of '.jpg': '.../ab12c.jpg' becomes 'ab12c'.
			for (int i = 0, max = storedFiles.Length; i < max; i++)
			{
				// Any path of ten characters or fewer ends the scan and cancels the store
				// entirely.
				if (storedFiles[i].Length > 10)
				{
					storedFiles[i] = storedFiles[i].Substring(storedFiles[i].Length - 9, 9).ToLowerInvariant().Replace(".jpg", string.Empty);
				}
				else
				{
					// Wrong Type & Size of FileTag
					storeIt = false;
					break;
				}

				// Tags are compared without their last character, and the first match ends the
				// scan. An identical tag means nothing is written. Stored 'ab12c' against new
				// 'ab12d' marks 'ab12c' to be replaced under the new name.
				if (storedFiles[i].Length == 5)
				{
					string one = storedFiles[i].Remove(storedFiles[i].Length-1, 1);
					string two = fileTag.Remove(fileTag.Length-1, 1);
					if (one == two)
					{
						if (storedFiles[i] == fileTag)
						{
							// Abort Storing - are same
							storeIt = false;
						}
						else
						{
							// Rename at Storing - different quality
							duplicateIn = storedFiles[i];
						}
						break;
					}
				}
			}
			
			// Check Ad Size ----------------------------------------------
			if (srcFile.width + srcFile.height < 300)
			{
				// very small creatives disabled
				storeIt = false;
			}

			// Check wsha() File & Store it When Not Existend -------------
			if (storeIt)
			{
				// Textures whose width plus height is under 300, such as 120x150, are already
				// excluded. Here the write is skipped when the encoding reaches 409600 bytes (400
				// KiB), but srcFile is still destroyed.
				byte[] bytes = srcFile.EncodeToJPG(100);
				if (bytes.LongLength < 409600)
				{
					// filesize < 400 KiByte
					if (duplicateIn.Length == 5)
					{
						// Overwrites the older variant's file and then renames it to the new tag,
						// so the variant is replaced rather than a second file added.
						File.WriteAllBytes(path + "/" + duplicateIn + ".jpg", bytes);
						File.Move(path + "/" + duplicateIn + ".jpg", path + "/" + fileTag + ".jpg");
					}
					else
					{
						File.WriteAllBytes(path + "/" + fileTag + ".jpg", bytes);
					}
				}

				// Cleanup
				bytes = null;
				Object.Destroy( srcFile );
				srcFile = null;
			}
			else Object.Destroy( srcFile );
		}
	}

	#endregion AdCache
	
	
	#region “Tools”

	// Find Smallest Value in Float Array
	public static int IndexOfSmallestValue(float[] values)
	{
		// An empty array throws IndexOutOfRangeException. The strict less-than keeps the first
		// index on ties, so {3, 1, 1} gives 1.
		float min = values[0];
		int index = 0;
		for(int i = 1, max = values.Length; i < max; i++)
		{
			if(values[i] < min)
			{
				min = values[i];
				index = i;
			}
		}
		return index;
	}

	// Convert Euler to Direction Vector (3 Dim)
	public static Vector3 ToDirection(this Vector3 euler)
	{
		// Rotates the forward axis by the angles in degrees; (0, 90, 0) gives roughly (1, 0, 0).
		return Quaternion.Euler(euler) * Vector3.forward;
	}
	
	// Convert Single Value to Direction Vector (3 Dim)
	public static Vector3 ToDirection(this int euler)
	{
		// The int is a yaw in degrees around the up axis, so 180 gives roughly (0, 0, -1).
		return Quaternion.Euler( new Vector3(0, euler, 0) ) * Vector3.forward;
	}

	// Convert Vector3 (x|y|z) to Vector2(x|z)
	public static Vector2 To2D(this Vector3 Position3D)
	{
		return new Vector2(Position3D.x, Position3D.z);
	}
	
	/// <summary>
	/// Does nothing for a null or empty base URL. Otherwise it sends a fire-and-forget request
	/// whose query carries the LoadInfo car and mission numbers, the theme's int value and the
	/// state's enum name. The invariant culture keeps the numbers free of locale separators.
	/// </summary>
	public static void LogLevelStatus(string logStatsUrl, LevelLogState state, Themes theme)
	{
		// return if not initalized
		if (string.IsNullOrEmpty(logStatsUrl))
		{
			return;
		}
		
		// Declare
		string car = gSys.LoadInfo.Car.ToString(CultureInfo.InvariantCulture);
		string mission = gSys.LoadInfo.Mission.ToString(CultureInfo.InvariantCulture);
		string th = ((int)theme).ToString(CultureInfo.InvariantCulture);
		// prepare Request
		string webCall = logStatsUrl + "?t=l&g=vp3d&c="+car+"&w="+th+"&l="+mission+"&s="+state.ToString();
		// Create Request Object
		wsBackgroundRequest.Create(webCall);
	}
	
	public static void LogActionCall(string logStatsUrl, ActionName actionCall)
	{
		// return if not initalized
		if (string.IsNullOrEmpty(logStatsUrl))
		{
			return;
		}
		
		// Declare
		string action = ((int)actionCall).ToString(CultureInfo.InvariantCulture);
		// prepare Request
		string webCall = logStatsUrl + "?t=a&g=vp3d&a="+action;
		// Create Request Object
		wsBackgroundRequest.Create(webCall);
	}

	#endregion "Tools"


	#region “Access Class Members”

	/// <summary>
	/// Values live only in static memory, not PlayerPrefs, and reset when the app restarts.
	/// </summary>
	public static class LoadInfo
	{
		static int car;
		static Themes theme;
		static int mission;
		static string missionDef = string.Empty;
		static int amac;
		static int lastLvTime;

		// Access Statics
		public static int Car 
		{ get{return car;} 
			set{car = value;} }

		public static Themes Theme 
		{ get{return theme;} 
			set{theme = value;} }

		public static int Mission 
		{ get{return mission;} 
			set{mission = value;} }

		public static string MissionDef 
		{ get{return missionDef;} 
			set{missionDef = value;} }

		public static int AmAc		// Ammount Active Plugins to Skip since last level
		{ get{return amac;} 
			// Clamped to 0..8, so setting 12 stores 8 and -1 stores 0.
			set{amac = Mathf.Clamp(value,0,8);} }

		public static int LastLvTime 	// Seconds since last level
		{ get{return lastLvTime;} 
			// Clamped to 0..40; assigning 55 stores 40.
			set{lastLvTime = Mathf.Clamp(value,0,40);} }
	}

	/// <summary>
	/// Every property hits PlayerPrefs on each access, with booleans stored as 1 or 0. A missing
	/// key reads as false, as 1 for Quality, or as 0 for the integer settings.
	/// </summary>
	public static class Settings
	{
		// Sound Settings
		public static bool MusicMenu
		{
			get
			{
				return PlayerPrefs.HasKey("sys_menu_music") ?
						PlayerPrefs.GetInt("sys_menu_music") == 1 : false;
			}
			set
			{
				PlayerPrefs.SetInt("sys_menu_music", value ? 1 : 0);
			}
		}
		
		public static bool MusicGame
		{
			get
			{
				return PlayerPrefs.HasKey("sys_game_music") ?
						PlayerPrefs.GetInt("sys_game_music") == 1 : false;
			}
			set
			{
				PlayerPrefs.SetInt("sys_game_music", value ? 1 : 0);
			}
		}
		
		public static bool sTone // Selective Tone
		{
			get
			{
				return PlayerPrefs.HasKey("sys_sTone") ?
						PlayerPrefs.GetInt("sys_sTone") == 1 : false;
			}
			set
			{
				PlayerPrefs.SetInt("sys_sTone", value ? 1 : 0);
			}
		}


	
		// Shadow Quality
		public static QualityStage Quality
		{
			get
			{
				// The stored int is cast straight to QualityStage without a range check.
				return (QualityStage)(PlayerPrefs.HasKey("sys_quality") ?
						PlayerPrefs.GetInt("sys_quality") : 1);
			}
			set
			{
				PlayerPrefs.SetInt("sys_quality", (int)value);
			}
		}

	
		// Camera Settings
		public static bool RearView 
		{ 
			get
			{
				return PlayerPrefs.HasKey("sys_autorev") ?
						PlayerPrefs.GetInt("sys_autorev") == 1 : false;
			} 
			
			set
			{
				PlayerPrefs.SetInt("sys_autorev", value ? 1 : 0);
			} 
		}
		
		public static bool AutoDeturn
		{
			get
			{
				return PlayerPrefs.HasKey("sys_autodet") ?
						PlayerPrefs.GetInt("sys_autodet") == 1 : false;
			}
			set
			{
				PlayerPrefs.SetInt("sys_autodet", value ? 1 : 0);
			}
		}

		public static bool LegacyViewSwitch
		{
			get
			{
				return PlayerPrefs.HasKey("sys_legacyView") ?
					PlayerPrefs.GetInt("sys_legacyView") == 1 : false;
			}
			set
			{
				PlayerPrefs.SetInt("sys_legacyView", value ? 1 : 0);
			}
		}

		
		// Control Settings
		public static int Steering
		{
			get
			{
				// The setter clamps to 0..2, but the getter returns whatever int is stored under
				// the key.
				return PlayerPrefs.HasKey("sys_steering") ?
					PlayerPrefs.GetInt("sys_steering") : 0;
			}
			set
			{
				PlayerPrefs.SetInt("sys_steering", Mathf.Clamp(value,0,2));
			}
		}

		public static int ControlButtonSize
		{
			get
			{
				return PlayerPrefs.HasKey("sys_conBSize") ?
					PlayerPrefs.GetInt("sys_conBSize") : 0;
			}
			set
			{
				// Clamped to -6..6, with 0 as the default when unset.
				PlayerPrefs.SetInt("sys_conBSize", Mathf.Clamp(value,-6,6));
			}
		}

		public static int ControlWheelSize
		{
			get
			{
				return PlayerPrefs.HasKey("sys_conWSize") ?
					PlayerPrefs.GetInt("sys_conWSize") : 0;
			}
			set
			{
				PlayerPrefs.SetInt("sys_conWSize", Mathf.Clamp(value,-8,8));
			}
		}

		public static bool FlipControls
		{
			get
			{
				return PlayerPrefs.HasKey("sys_flipCon") ?
					PlayerPrefs.GetInt("sys_flipCon") == 1 : false;
			}
			set
			{
				PlayerPrefs.SetInt("sys_flipCon", value ? 1 : 0);
			}
		}
	}

	public static class Info
	{
		static bool iable = false;
		static int backLink = 0;
		static bool doRS = false;
		static string language = string.Empty;
		
		public static int MasterVersion { get{ return 1; } }
		public static string SubVersion { get{ return "04"; } }
		
		// Legacy Size Mode - Support for younger Plugins
		public static ScreenSizes SizeModeLegacy
		{
			get
			{
				// Buckets on width plus height: 1280x720 sums to 2000, giving MD. Sums of 1130 or
				// less also fall back to LD, and HD is the top bucket here.
				float dim = Screen.width + Screen.height;
				
				if(dim > 1130 && dim < 1880)
					return ScreenSizes.LD;
				else if(dim >= 1880 && dim < 2650)
					return ScreenSizes.MD;
				else if(dim >= 2650)
					return ScreenSizes.HD;
				else
					return ScreenSizes.LD;
			}
		}
		
		public static float SizeMulLegacy
		{
			get
			{
				return ( SizeModeLegacy == ScreenSizes.HD ? 2.15f : SizeModeLegacy == ScreenSizes.MD ? 1.6f : 1f );
			}
		}

		// Actual Size Mode
		public static ScreenSizes SizeMode
		{
			get
			{
				// Same buckets as SizeModeLegacy, except that sums of 3300 or more become UD. So
				// 2560x1440 (4000) is UD here but HD in the legacy mode, giving 2.7 from SizeMul
				// versus 2.15.
				float dim = Screen.width + Screen.height;
				
				if(dim > 1130 && dim < 1880)
					return ScreenSizes.LD;
				else if(dim >= 1880 && dim < 2650)
					return ScreenSizes.MD;
				else if(dim >= 2650 && dim < 3300)
					return ScreenSizes.HD;
				else if(dim >= 3300)
					return ScreenSizes.UD;
				else
					return ScreenSizes.LD;
			}
		}
		
		public static float SizeMul
		{
			get
			{
				return ( SizeMode == ScreenSizes.UD ? 2.7f : SizeMode == ScreenSizes.HD ? 2.15f : SizeMode == ScreenSizes.MD ? 1.6f : 1f );
			}
		}
		
		public static bool RamOk
		{
			get
			{
				return PlayerPrefs.HasKey("sys_ram") ?
						PlayerPrefs.GetInt("sys_ram") == 1 : false;
			}
		}
		
		public static bool CpuAvgEfficiency
		{
			get
			{
				// The stored string goes through gEncrypt.FromDB and DecryptINT. A missing key
				// gives false, and a decode exception is logged and leaves the level at 0, which
				// also gives false.
				if(PlayerPrefs.HasKey("mGzw+0JQN+6z5/hZA/Df"))
				{
					int CpuLevel = 0;
					try
					{
						CpuLevel = gEncrypt.DecryptINT( gEncrypt.FromDB(PlayerPrefs.GetString("mGzw+0JQN+6z5/hZA/Df")) );
					}
					catch(System.Exception ex)
					{
						Debug.LogWarning("CpuEfficiencyLevel: " + ex);
					}
				 
					// Only levels from 1999 through 8502 inclusive count as true.
					if(CpuLevel >= 1999 && CpuLevel <= 8502)
					{
						return true;
					}
					else
					{
						return false;
					}	
				}
				else
				{
					return false;
				}
			}
		}
		
		public static bool Iable
		{
			get{	return iable;	}
			set{	iable = value;	}
		}
		
		public static bool Rated
		{
			get{
				// GetInt yields 0 for a missing key, so an unset flag reads as false without a
				// HasKey check.
				return PlayerPrefs.GetInt("sys_rtg") == 1;
			}
			set{
				PlayerPrefs.SetInt("sys_rtg", value ? 1 : 0);
			}
		}
		
		public static int BackLink
		{
			get{	return backLink;	}
			set{	backLink = value;	}
		}
		
		public static bool isDesktop
		{
			get{
				return SystemInfo.deviceType == DeviceType.Desktop;
			}
		}
		
		public static bool DoRS
		{
			get{
				return doRS;
			}
			set{
				doRS = value;
			}
		}
	
    	public static string SysLang
    	{
    		get
    		{
		    	// Caches the system language's enum name on first read; later reads return that
		    	// string.
		    	if(language.Length < 1)
		    		language = Application.systemLanguage.ToString();
		    	
		    	return language;
	    	}
    	}
	}

	#endregion Access Class members
}
