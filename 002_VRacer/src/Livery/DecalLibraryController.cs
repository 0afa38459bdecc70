using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Livery
{
    /// <summary>
    /// Library panel of the decal editor: it lists one group of the decal library at a time and
    /// makes the clicked item the projector's decal template, coloured with decalColor. Items of
    /// the unlockable groups stay locked until won after races. The "My Logos" group lists the
    /// player's logos, with tools to add, edit, duplicate and delete them; it stays empty while a
    /// logo is being edited, so a logo never holds a logo.
    /// </summary>
    public class DecalLibraryController : LiveryEditorPanel
    {
        /// <summary>
        /// A logo of the player's, drawn from the logo composition named in Data.
        /// </summary>
        public class LogoItem : IRenderDecalItem
        {
            private string _id;

            public LogoItem(string id)
            {
                _id = id;
            }

            public int Id { get { return DecalData.LOGO; } }
            public bool UseColor { get { return false; } }
            public string Data { get { return _id; } }
        }

        /// <summary>
        /// The id DecalLibraryList gives to the group of the player's logos.
        /// </summary>
        public const int MyLogosGroupId = 10;

        public PropertyController<Color> decalColor = new PropertyController<Color>(Color.green);
        /// <summary>
        /// Index of the shown group among the groups offered; groups hidden in build are offered
        /// only in the editor.
        /// </summary>
        public PropertyController<int> group = new PropertyController<int>(-1);
        public ComboSliderController groupController;
        public Transform itemContainer;
        public Button itemTemplate;
        public Button colorButton;
        public GameObject logoTools;

        List<DecalLibraryGroup> _groups = new List<DecalLibraryGroup>();
        List<Button> _items = new List<Button>();
        IRenderDecalItem _selected;

        bool EditingLogo => JMonoSingleton<DecalManager>.Instance.composition.type == VRacer.GameLogic.CompositionType.Logos;

        /// <summary>
        /// Set up in Awake, which the editor's tabs run at start, so that SelectMyLogo works even
        /// before the panel has been shown.
        /// </summary>
        void Awake()
        {
            // Starts from the manager's default template, the first item of the library.
            _selected = JMonoSingleton<DecalManager>.Instance.decalTemplate;
            itemTemplate.gameObject.SetActive(false);

            List<string> names = new List<string>();
            foreach (var g in JMonoSingleton<DecalManager>.Instance.library.groupList)
            {
                if (!g.hiddenInBuild || Application.isEditor)
                {
                    _groups.Add(g);
                    names.Add(g.name);
                }
            }

            decalColor.OnValueChanged += (x) =>
            {
                JMonoSingleton<DecalManager>.Instance.decalColor = x;
                if (colorButton)
                {
                    colorButton.transform.GetChild(0).GetComponent<Graphic>().color = x;
                }
            };
            if (colorButton)
            {
                // Undo is false: the decal colour is a brush setting, not a change to the
                // composition.
                colorButton.onClick.AddListener(() =>
                {
                    JMonoSingleton<DecalEditorController>.Instance.EditColor(decalColor, false);
                });
            }

            group.OnValueChanged += (x) => RefreshItems();
            groupController.Bind(group, new Vector2Int(0, names.Count - 1), names.ToArray());
            group.Value = 0;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            JMonoSingleton<DecalManager>.Instance.CurrentTool = Tool.Decal;
            JMonoSingleton<DecalManager>.Instance.SetDecalTemplate(_selected);
            JMonoSingleton<DecalManager>.Instance.decalColor = decalColor.Value;
            // The player's logos may have changed while the panel was hidden.
            RefreshItems();
        }

        /// <summary>
        /// Null clears the selection, so no decal is placed until an item is picked.
        /// </summary>
        public void Select(IRenderDecalItem item)
        {
            _selected = item;
            JMonoSingleton<DecalManager>.Instance.SetDecalTemplate(item);
        }

        /// <summary>
        /// Shows the "My Logos" group and picks the named logo.
        /// </summary>
        public void SelectMyLogo(string id)
        {
            for (int i = 0; i < _groups.Count; i++)
            {
                if (_groups[i].id == MyLogosGroupId)
                {
                    group.Value = i;
                }
            }
            RefreshItems();
            Select(new LogoItem(id));
        }

        public void NewLogo()
        {
            JServices.Get<ILiveryService>().AddLogo();
            RefreshItems();
        }

        /// <summary>
        /// The garage swaps the livery being edited for the selected logo; saving or discarding the
        /// logo brings the livery back with this panel on that logo.
        /// </summary>
        public void EditLogo()
        {
            if (_selected is LogoItem && !EditingLogo)
            {
                FindObjectOfType<VRacer.GameLogic.GarageState>().SwitchToLogoEditing(_selected.Data);
            }
        }

        public void DuplicateLogo()
        {
            if (_selected is LogoItem)
            {
                JServices.Get<ILiveryService>().DuplicateLogo(_selected.Data);
                RefreshItems();
            }
        }

        /// <summary>
        /// A logo still used by a saved livery is kept, or that livery would lose it.
        /// </summary>
        public void DeleteLogo()
        {
            if (_selected is LogoItem && !JServices.Get<ILiveryService>().IsLogoUsed(_selected.Data))
            {
                JServices.Get<ILiveryService>().DeleteLogo(_selected.Data);
                Select(null);
                RefreshItems();
            }
        }

        void RefreshItems()
        {
            foreach (var button in _items)
            {
                // Detached first, since Destroy only takes effect at the end of the frame.
                button.transform.SetParent(null);
                Destroy(button.gameObject);
            }
            _items.Clear();

            if (group.Value < 0 || group.Value >= _groups.Count)
            {
                return;
            }

            int groupId = _groups[group.Value].id;
            bool myLogos = groupId == MyLogosGroupId;
            if (logoTools)
            {
                logoTools.SetActive(myLogos && !EditingLogo);
            }

            if (myLogos)
            {
                if (!EditingLogo)
                {
                    var service = JServices.Get<ILiveryService>();
                    foreach (var id in service.GetMyLogoList())
                    {
                        AddItem(new LogoItem(id), service.GetLogo(id), false);
                    }
                }
                return;
            }

            foreach (var item in JMonoSingleton<DecalManager>.Instance.library.list)
            {
                if (item.groupId == groupId)
                {
                    AddItem(item, item.Image, IsLocked(item));
                }
            }
        }

        void AddItem(IRenderDecalItem item, Texture image, bool locked)
        {
            var button = Instantiate(itemTemplate, itemContainer);
            button.gameObject.SetActive(true);
            button.GetComponentInChildren<RawImage>().texture = image;
            button.interactable = !locked;
            button.onClick.AddListener(() => Select(item));
            _items.Add(button);
        }

        /// <summary>
        /// Unlockable items are won one at a time after races, in library order: the first
        /// unlockedDecals of them are free to use.
        /// </summary>
        bool IsLocked(DecalLibraryItem item)
        {
            var library = JMonoSingleton<DecalManager>.Instance.library;
            if (!library.IsUnlockable(item))
            {
                return false;
            }

            int index = 0;
            foreach (var x in library.list)
            {
                if (x == item)
                {
                    break;
                }
                if (library.IsUnlockable(x))
                {
                    index++;
                }
            }
            return index >= Globals.Profile.raceHistory.unlockedDecals;
        }
    }
}
