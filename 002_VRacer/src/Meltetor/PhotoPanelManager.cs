/*
 * Service that manages screenshots stored as JPG files in a Screenshots folder under persistent
 * data. It drives two views that work independently. The slideshow loads the next file into a
 * shared texture every delay seconds and raises OnPhotoReady while panels are registered. The roll
 * is browsed with NextPhotoRoll and DeleteFromRoll. Both views read the cached _list, which must
 * be rebuilt with RefreshList after files change; Save does this one second after writing. Awake
 * creates the folder, fills the list and registers under IPhotoPanelManager, and OnDestroy
 * unregisters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Meltetor
{
    public class PhotoPanelManager : JMonoBehaviour, IService, IPhotoPanelManager
    {
        private string Folder
        {
            get
            {
                return Application.persistentDataPath + "/Screenshots";
            }
        }

        public int RollCount
        {
            get
            {
                return _list.Length;
            }
        }
        public string RollIndex
        {
            get
            {
                // For example, _rollIndex 0 with 5 files gives "1/5"; before browsing starts, -1
                // gives "0/5".
                return (_rollIndex + 1).ToString() + "/" + RollCount.ToString();
            }
        }

        public float delay = 5;
        /// <summary>
        /// -1 means the slideshow has not picked a photo yet.
        /// </summary>
        private int _index = -1;
        private int _rollIndex = -1;
        private List<UIPhotoPanel> _photoPanels = new List<UIPhotoPanel>();
        public event Action<Texture2D> OnPhotoReady;
        private Texture2D _photoTexture;
        private Texture2D _photoRollTexture;
        private Coroutine _slideshow;

        private string[] _list = new string[0];

        void Awake()
        {

            if (!Directory.Exists(Folder))
            {
                Directory.CreateDirectory(Folder);
            }
            this.RefreshList();

            RegisterService();
        }

        public void RegisterService()
        {
            JServices.Register<IPhotoPanelManager>(this as IPhotoPanelManager);
        }

        private void OnDestroy()
        {
            JServices.Unregister<IPhotoPanelManager>(this as IPhotoPanelManager);
        }

        public void RefreshList()
        {
            if (Directory.Exists(Folder))
            {
                _list = Directory.GetFiles(Folder, "*.jpg");
            }
            else
            {
                _list = new string[0];
            }
        }

        public void Register(UIPhotoPanel item)
        {
            if (!_photoPanels.Contains(item))
            {
                _photoPanels.Add(item);
            }

            // Every Register call restarts the slideshow on the next photo, even when the panel
            // was already registered.
            LoadNext();
        }

        public void Unregister(UIPhotoPanel item)
        {
            _photoPanels.Remove(item);
        }

        public void Save(Texture2D tex)
        {
            File.WriteAllBytes(Destination(), tex.EncodeToJPG());

            StartCoroutine(Wait(() =>
            {
                RefreshList();
                LoadNext();
            }));
        }

        private string Destination()
        {
            // Uses the lowest free number: if _0 and _2 exist, the photo is written as
            // vracer_screenshot_1.jpg.
            string dest = Folder + "/vracer_screenshot_$.jpg";

            int i = 0;
            while (File.Exists(dest.Replace("$", i.ToString())))
            {
                i++;
            }

            return dest.Replace("$", i.ToString());
        }

        private IEnumerator Wait(Action callback)
        {
            yield return new WaitForSeconds(1);
            callback.Invoke();
        }

        public Texture2D NextPhotoRoll(bool next)
        {
            // Adding RollCount keeps the result non-negative. With 3 files, moving forward from -1
            // gives (3 − 1 + 1) % 3 = 0, and moving back from 0 gives (3 + 0 − 1) % 3 = 2.
            _rollIndex = (RollCount + _rollIndex + (next ? 1 : -1)) % RollCount;

            if (_photoRollTexture == null)
            {
                // A 1x1 placeholder; LoadImage resizes the texture to the decoded image.
                _photoRollTexture = new Texture2D(1, 1, TextureFormat.ARGB32, true);
            }

            _photoRollTexture.LoadImage(File.ReadAllBytes(_list[_rollIndex]));

            return _photoRollTexture;
        }

        public void DeleteFromRoll()
        {
            File.Delete(_list[_rollIndex]);
            RefreshList();
            if (RollCount > 0)
            {
                // Stays at the same position and wraps when the last file was deleted: removing
                // index 2 of 3 leaves 2 files, and 2 % 2 = 0.
                _rollIndex = _rollIndex % RollCount;
                _photoRollTexture.LoadImage(File.ReadAllBytes(_list[_rollIndex]));
            }
        }

        public void CloseRoll()
        {
            // The destroyed texture compares equal to null, so NextPhotoRoll creates a new one;
            // resetting to -1 makes the next forward step start at index 0.
            Destroy(_photoRollTexture);
            _rollIndex = -1;
        }

        private void LoadNext()
        {
            if (_photoPanels.Count == 0 || _list.Length == 0)
            {
                return;
            }

            if (_index == -1)
            {
                // The start file depends on time since level load, for example 7.6 s rounds to 8,
                // and 8 % 3 = 2 with 3 files.
                _index = Mathf.RoundToInt(Time.timeSinceLevelLoad) % _list.Length;
            }
            else
            {
                _index = (_index + 1) % _list.Length;
            }

            if (_photoTexture == null)
            {
                _photoTexture = new Texture2D(1, 1, TextureFormat.ARGB32, true);
            }

            // Read or decode errors are swallowed, so the timer below still restarts.
            try
            {
                _photoTexture.LoadImage(File.ReadAllBytes(_list[_index]));
                this.OnPhotoReady?.Invoke(_photoTexture);
            }
            catch
            {
            }

            // Keeps a single slideshow timer. Pending Save callbacks on this component keep
            // running.
            if (_slideshow != null)
            {
                StopCoroutine(_slideshow);
            }
            _slideshow = StartCoroutine(Delayed());
        }

        private IEnumerator Delayed()
        {
            yield return new WaitForSeconds(delay);

            // The chain continues only while the "ui" state machine is not in "none"; otherwise it
            // stops until Register or Save calls LoadNext again.
            if (JMonoSingleton<StateMachines.StateManager>.Instance.GetStateMachine("ui").CurrentStateId != "none")
            {
                LoadNext();
            }
        }
    }
}
