/*
 * Singleton that turns text keys into translated strings and registers its Get as
 * UIMainController's localizer. Load takes the table from an external file if one exists, else a
 * Resources text asset, else a default LocalizationData, then applies the current language.
 * Changes only set a refresh flag; the next Update reprocesses every LocalizedText in the scene
 * and raises OnLanguageChanged. With an external file, a coroutine re-reads it when its write time
 * changes, and the L key cycles its languages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Meltetor.UI.Interface;

namespace Meltetor.UI
{
	public class LocalizationManager : JMonoSingleton<LocalizationManager>
	{
		public string forcedLanguage = "";
		public string defaultLanguage = "en";
		public bool forceDefaultLanguageInEditor = true;

		public string externalPath = "$localizationData";
		public string resourcePath = "Localization/vracer";
		public string dumpPath = "d:/temp/vracer.tsv";

		public event Action OnLanguageChanged;

		string _languageKey = "Language";
		private Dictionary<string, string> _missingEntries = new Dictionary<string, string>();
		private bool _needRefresh = false;

		public bool dontLocalizeInEditor = false;
		public bool showWarningsInEditor = false;

		public string currentLanguage = "";

		protected string LanguageToUse
		{
			// A non-empty forcedLanguage overrides the selected language for lookups, while
			// currentLanguage keeps the selection.
			get { return (String.IsNullOrEmpty(forcedLanguage)) ? currentLanguage : forcedLanguage; }
		}

		LocalizationData _data = null;
		private bool _ready = false;
		private bool _loadedFromDisk = false;

		enum ClearMode
		{
			CurrentLanguage,
			English,
			None
		}

		ClearMode _cleared = ClearMode.CurrentLanguage;
		string _testedLanguage = "";
		private bool _noLanguage = false;
		public bool getLocalizationFromServer = true;

		protected override void Awake()
		{
			base.Awake();

			// A language saved by SetDefaultLanguage takes precedence over the inspector default.
			if (PlayerPrefs.HasKey(_languageKey))
			{
				defaultLanguage = PlayerPrefs.GetString(_languageKey);
				JLog("Default language in PlayerPrefs:" + defaultLanguage);
			}
			currentLanguage = defaultLanguage;

			UIMainController.Instance.RegisterLocalizeDelegate(Get);

			Load();
			// Set only after Load, so Get answers "%key%" for calls made during loading.
			_ready = true;
		}

		[ContextMenu("Reload")]
		public void Load()
		{
			_data = null;
			_missingEntries.Clear();

			if (LoadFromDisk())
			{
				StartCoroutine(RefreshFromDiskFile());
			}

			if (_data == null)
			{
				string resName = "Localization/vracer";
				TextAsset res = Resources.Load<TextAsset>(resName);
				if (res == null)
				{
					Debug.LogError("No localization file: " + resName);
				}
				else
				{
					JLog("reading internal localization from resources");
					// "\r\n" is listed first so Windows line endings split once instead of leaving
					// an extra empty line.
					_data = new LocalizationData(res.text.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None));
				}
			}

			// A default LocalizationData keeps later lookups and SetLanguage calls from working on
			// null.
			if (_data == null)
			{
				_data = new LocalizationData();
			}

			SetLanguage(currentLanguage);
			_needRefresh = true;
		}

		bool LoadFromDisk()
		{
			// The resolved path is written back, so the polling coroutine and later reloads use
			// it.
			externalPath = AssetLocator.ResolvePath(externalPath);

			if (File.Exists(externalPath))
			{
				try
				{
					JLog("Reading external localization from " + externalPath);
					_data = new LocalizationData(File.ReadAllLines(externalPath));
					return true;
				}
				catch (Exception e)
				{
					JLogError("error reading external localization: " + e.Message);
				}
			}
			return false;
		}

		void Update()
		{
			if (_needRefresh)
			{
				foreach (LocalizedText text in FindObjectsOfType<LocalizedText>())
				{
					text.Process();
				}
				_needRefresh = false;

				OnLanguageChanged?.Invoke();
			}

			// _loadedFromDisk is set by the polling coroutine, so language cycling works only with
			// an external file.
			if (_loadedFromDisk && Input.GetKeyDown(KeyCode.L))
			{
				TestNextLanguage();
			}
		}

		public bool ContainsKey(string key)
		{
			return _data.Contains(key);
		}

		public string Get(string key, GameObject requester = null)
		{
			// A leading "|" marks text that is already final: "|Hello" returns "Hello".
			if (key.StartsWith("|"))
			{
				return key.Substring(1);
			}
			else if (key.Contains(".|"))
			{
				// Only the first dot is checked: "menu.|Play" returns "Play", but "a.b.|c" falls
				// through to a normal lookup.
				int dotIndex = key.IndexOf('.');
				if (dotIndex > 0 && key[dotIndex + 1] == '|')
				{
					return key.Substring(dotIndex + 2);
				}
			}

			if (!_ready || dontLocalizeInEditor)
			{
				return "%" + key + "%";
			}

			string str = _data.Get(key);
			if (!string.IsNullOrEmpty(str))
			{
				return str;
			}

			// An empty translation shows the key in percent signs without recording it as missing.
			if (str == "")
			{
				return "%" + key + "%";
			}

			if (Application.isEditor && showWarningsInEditor)
			{
				// Each missing key is recorded once, lowercased, with the requester and up to
				// three ancestors, e.g. "Canvas.Panel.Button.Label"; the warning is logged on
				// every call.
				if (!_missingEntries.ContainsKey(key.ToLower()))
				{
					string sender = "unknown";
					if (requester != null)
					{
						sender = requester.name;
						for (int i = 3; requester.transform.parent != null && i > 0; i--)
						{
							requester = requester.transform.parent.gameObject;
							sender = requester.name + "." + sender;
						}

					}
					_missingEntries[key.ToLower()] = sender;
				}
				Debug.LogWarning("Can't find localization (language=" + currentLanguage + ") for key: " + key);
			}

			return "%" + key + "%";
		}

		public string PreventFurtherLocalization(string key, GameObject requester = null)
		{
			// The "|" prefix makes any later Get return the translated text unchanged.
			return "|" + Get(key, requester);
		}

		[ContextMenu("ForceRefresh")]
		public void ForceRefresh()
		{
			_data.SetLanguage(LanguageToUse);
			_needRefresh = true;
		}

		public void SetDefaultLanguage(string language)
		{
			defaultLanguage = language;
			currentLanguage = language;
			PlayerPrefs.SetString(_languageKey, language);
			PlayerPrefs.Save();
			_data.SetLanguage(LanguageToUse);
			_needRefresh = true;
		}

		public void SetLanguage(string language)
		{
			// In the editor this ignores the argument and reapplies defaultLanguage.
			if (Application.isEditor && forceDefaultLanguageInEditor)
			{
				language = defaultLanguage;
			}
			JLog("Set language: " + language);
			_needRefresh = true;
			currentLanguage = language;
			_data.SetLanguage(LanguageToUse);
		}

		[ContextMenu("AttachLocalizedToText")]
		public void AttachLocalizedToText()
		{
			foreach (Text text in FindObjectsOfType<Text>())
			{
				if (text.gameObject.GetComponent<LocalizedText>() == null)
				{
					text.gameObject.AddComponent<LocalizedText>();
				}
			}
		}

		public void AddOrReplaceKey(string space, string key, string value)
		{
			Debug.LogError("NOT IMPLEMENTED");
		}

		[ContextMenu("TestNextLanguage")]
		void TestNextLanguage()
		{
			// Cycles through the table's languages, then a default-data state, then back to the
			// first: with "en" and "fr", en goes to fr, fr to the default data, and that to en.
			int selectedIndex = -1;
			if (_noLanguage)
			{
				selectedIndex = 0;
			}
			else
			{
				for (int i = 0; i < _data.languages.Count; i++)
				{
					if (_data.languages[i] == currentLanguage)
					{
						selectedIndex = i;
					}
				}
				selectedIndex++;
				if (selectedIndex == _data.languages.Count) selectedIndex = -1;
			}

			_noLanguage = (selectedIndex == -1);
			if (selectedIndex >= 0)
			{
				// Re-reading the file also restores the table after the default-data step.
				LoadFromDisk();
				SetLanguage(_data.languages[selectedIndex]);
			}
			else
			{
				_data = new LocalizationData();
				SetLanguage(currentLanguage);
			}
			_needRefresh = true;
		}

		[ContextMenu("DumpAllEntriesIncludingMissingOnes")]
		void DumpAllEntriesIncludingMissingOnes()
		{
			dumpPath = AssetLocator.ResolvePath(dumpPath);

			List<LocalizationItem> itemList = new List<LocalizationItem>();
			foreach (LocalizationItem i in _data.entries)
			{
				i.RevertEndOfLine();
				itemList.Add(i);
			}
			foreach (var i in _missingEntries)
			{
				LocalizationItem item = new LocalizationItem();
				item.key = i.Key;
				item.desc = i.Value;
				// Missing keys get one empty value slot per language and the requester path as
				// description.
				item.values = new string[_data.languages.Count];
				itemList.Add(item);
			}
			itemList.Sort((x, y) => x.key.CompareTo(y.key));

			string[] res = new string[1 + itemList.Count];
			res[0] = _data.ToString();
			for (int i = 0; i < itemList.Count; i++)
			{
				res[i + 1] = itemList[i].ToString();
			}
			File.WriteAllLines(dumpPath, res);
			Debug.Log("Dumping to " + dumpPath);
			// Load rebuilds the table and clears the missing-key record after the dump.
			Load();
		}

		private IEnumerator RefreshFromDiskFile()
		{
			_loadedFromDisk = true;
			DateTime write = File.GetLastWriteTime(externalPath);
			while (true)
			{
				// Polls every five seconds for the life of the component; a changed write time
				// re-reads the file and reapplies the language.
				yield return new WaitForSeconds(5);
				if (write != File.GetLastWriteTime(externalPath))
				{
					write = File.GetLastWriteTime(externalPath);
					LoadFromDisk();
					SetLanguage(currentLanguage);
					_needRefresh = true;
				}
			}
		}
	}
}
