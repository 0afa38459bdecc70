/*
 * Builds, in code, the garage's scene objects and the templates the comments call prefabs. Objects
 * are made with New or NewUI, components are attached with Add, whose initialiser fills their
 * fields, and buttons are wired to methods by name through Persistent. Templates the game copies
 * are built inside EngineHost.Asset, whose builder returns their root. BuildGarageBike fills the
 * MainBike scene and BuildGarage the UI scene. The livery editor's tools are composed bottom-up,
 * each builder returning the component its caller stores in a field, so a target must exist before
 * a button is wired to it.
 */
using System.Collections.Generic;
using Livery;
using Meltetor;
using Meltetor.StateMachines;
using Meltetor.UI;
using Meltetor.VR;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.GameLogic;
using VRacer.UI.View;

namespace VRacerStart
{
    /// <summary>
    /// The garage (ui state garage) and what it paints. In the MainBike scene: the main bike's
    /// livery (BikeLiveryGenerator, BikeCustomizer), the livery tools' singletons and the bike,
    /// suit and helmet models (blank placeholders with the receivers, renderers and materials the
    /// livery code reads). In the UI scene: the garage page (GarageState) with the variations
    /// (UIVariationSelection), the liveries of a type (LiveryState, UILiveryListController) and the
    /// livery editor (LiveryEditorState and its tools: spray gun, projector, DecalEditorController
    /// with its paint, decal, text and layer panels), the popups the garage shows, and the main
    /// menu's Exit, which saves the profile and its liveries.
    /// </summary>
    public static partial class Scenes
    {
        // ---- the MainBike scene ----

        /// <summary>The main bike's livery, the livery tools' singletons and the models they paint.</summary>
        private static void BuildGarageBike(GameObject bike)
        {
            // BikeLiveryGenerator goes on the bike passed in; BikeCustomizer gets an object of its
            // own.
            Add<BikeLiveryGenerator>(bike);
            Add<BikeCustomizer>(New("BikeCustomizer"));
            // the purchases report to the analytics, unless the scene has them
            if (Object.FindObjectOfType<AnalyticsManager>() == null)
            {
                Add<AnalyticsManager>(New("AnalyticsManager"));
            }
            // the store's buttons play these (blank clips)
            UnityAudioSoundManager sounds = Object.FindObjectOfType<UnityAudioSoundManager>();
            // The scene must already hold a UnityAudioSoundManager. Its assets are created only
            // when absent, so these entries are appended to any mapping already there.
            if (sounds.assets == null)
            {
                sounds.assets = ScriptableObject.CreateInstance<UnityAudioAssets>();
            }
            foreach (SoundEvent e in new[] { SoundEvent.UI_Buy, SoundEvent.UI_NoMoney })
            {
                // The true lets Activator use the clip type's non-public parameterless
                // constructor, giving a clip with no audio data.
                sounds.assets.mapping.Add(new UnityAudioAssets.Entry { evt = e, clip = (AudioClip)System.Activator.CreateInstance(typeof(AudioClip), true) });
            }

            // The scene must already hold a DecalRendering. Every material template it gets is a
            // Blank, told apart only by name.
            DecalRendering rendering = Object.FindObjectOfType<DecalRendering>();
            rendering.decalMaterialTemplate = Blank("Decal");
            rendering.decalPaintMaterialTemplate = Blank("DecalPaint");
            rendering.blitMaterial = Blank("Blit");
            rendering.dilateMaterial = Blank("Dilate");
            rendering.clearAlphaMaterial = Blank("ClearAlpha");
            rendering.filteredPartMaterial = Blank("FilteredPart");

            // The text template is a TextMeshPro with an empty font asset named "Sans".
            // DecalTextManager gets it as its only template.
            TextMeshPro font = EngineHost.Asset(() =>
            {
                GameObject go = New("TextTemplate");
                Add<MeshRenderer>(go).sharedMaterial = Blank("Text");
                Add<TextMeshPro>(go).font = ScriptableObject.CreateInstance<TMP_FontAsset>();
                go.GetComponent<TextMeshPro>().font.name = "Sans";
                return go;
            }).GetComponent<TextMeshPro>();
            Add<DecalTextManager>(New("DecalTextManager"), m => m.templates = new[] { font });

            // one thumbnail camera a type, and the one for objects (index 3)
            GameObject shots = New("DecalScreenshoter");
            Camera[] views = new Camera[4];
            for (int i = 0; i < views.Length; i++)
            {
                // Each camera is disabled so none renders on its own every frame. The four are
                // handed to DecalScreenshoter together with the studio light.
                views[i] = Add<Camera>(New("View" + i, shots.transform));
                views[i].enabled = false;
            }
            Light light = Add<Light>(New("StudioLight", shots.transform));
            Add<DecalScreenshoter>(shots, s =>
            {
                s.renderView = views;
                s.studioLight = light;
            });

            // Every model of every type in the settings' BikeModels is dressed. Then logoModel is
            // replaced by the "logo livery model" prefab, dressed as a livery model with the
            // material name "Logo".
            DecalModels models = Globals.Settings.BikeModels;
            foreach (DecalModels.ItemModelType type in models.modelList)
            {
                foreach (DecalModels.ItemModel item in type.list)
                {
                    DressModels(type.type, item);
                }
            }
            models.logoModel = LiveryModel(Prefab<DecalModelRoot>("logo livery model"), "Logo");
        }

        /// <summary>
        /// The livery model gets a receiver to paint on (its material holds the albedo the
        /// livery starts from); the in-game model a renderer whose material BikeCustomizer finds by
        /// name, and the bike its stats (Settings/BikeSettings/NAME). Suits have a blank colour mask.
        /// </summary>
        private static void DressModels(DecalModels.Type type, DecalModels.ItemModel item)
        {
            // The material name follows the type: Bike gives Moto_Body, Suit gives Body_Albedo,
            // and any other type gives Casque.
            string material = type == DecalModels.Type.Bike ? "Moto_Body" : type == DecalModels.Type.Suit ? "Body_Albedo" : "Casque";
            LiveryModel(item.decalModel, material);
            EngineHost.Asset(() =>
            {
                GameObject body = GameObject.CreatePrimitive(PrimitiveType.Cube);
                // The visible cube loses its collider; only the livery model's cube keeps one for
                // painting.
                Object.DestroyImmediate(body.GetComponent<Collider>());
                body.transform.SetParent(item.inGameModel.transform, false);
                Material m = Blank(material);
                m.SetFloat("_ZWrite", 1);
                body.GetComponent<MeshRenderer>().sharedMaterial = m;
                if (type == DecalModels.Type.Bike)
                {
                    // The stats are loaded by the item's name, so an item named X reads
                    // Settings/BikeSettings/X.
                    Add<BikeAccelerationPitch>(item.inGameModel, p => p.settings = Load<BikeSettingsData>("Settings/BikeSettings/" + item.name));
                }
                return body;
            });
            if (type == DecalModels.Type.Suit)
            {
                // Suits get a 1×1 texture as their colour mask.
                item.mask = new Texture2D(1, 1);
            }
        }

        /// <summary>A livery model: one cube receiver under the root, with its collider, registered as the editor's "Prepare" does.</summary>
        private static DecalModelRoot LiveryModel(DecalModelRoot root, string material)
        {
            EngineHost.Asset(() =>
            {
                GameObject part = GameObject.CreatePrimitive(PrimitiveType.Cube);
                part.name = "Body";
                // The primitive's own collider is replaced by a MeshCollider on the same cube,
                // added below with the DecalReceiver.
                Object.DestroyImmediate(part.GetComponent<Collider>());
                part.transform.SetParent(root.transform, false);
                Material m = Blank(material);
                // The 4×4 texture stands as the albedo the livery starts from, set under
                // BikeCustomizer's albedo property so that code finds it.
                m.SetTexture(BikeCustomizer.albedoProp, new Texture2D(4, 4));
                part.GetComponent<MeshRenderer>().sharedMaterial = m;
                Add<MeshCollider>(part);
                Add<DecalReceiver>(part);
                // Init runs last, after the part, its collider and its receiver are under the
                // root, so the registration sees them.
                root.Init();
                return part;
            });
            return root;
        }

        private static Material Blank(string name)
        {
            // Every blank material uses the built-in Unlit/Texture shader; only its name sets it
            // apart.
            return new Material(Shader.Find("Unlit/Texture")) { name = name };
        }

        // ---- the UI scene ----

        /// <summary>
        /// The garage page: GarageState with the models' places and the rotater, the variations
        /// (state garage), the liveries of the chosen type (bike, suit, helmet) and the livery
        /// editor (their "editor" state); a Back button leaves each as UICoreController's back does.
        /// </summary>
        private static void BuildGarage(Transform parent, UIMainPanelController panel)
        {
            // Popups are built first, and only when the scene has no LobbyManager.
            BuildPopups();
            // The core controller is looked up in the panel's parents; the Back buttons and the
            // store button call it.
            UICoreController core = panel.GetComponentInParent<UICoreController>();

            GameObject garage = New("Garage", parent);
            Add<StateActivated>(garage, s => s.statePattern = new ListeningToStates { states = "garage", searchPattern = StateSearchPattern.StateAndChildren });
            // where the menu puts the player's view (Globals.PositionView), the models in front
            garage.transform.localPosition = Globals.UiRootPosition;
            Transform[] roots = new Transform[3];
            for (int i = 0; i < roots.Length; i++)
            {
                roots[i] = New(new[] { "BikeRoot", "SuitRoot", "HelmetRoot" }[i], garage.transform).transform;
                // Three roots side by side, 3 units ahead: x = 1.5 × (i − 1) gives −1.5, 0 and 1.5
                // for the bike, the suit and the helmet.
                roots[i].localPosition = new Vector3(1.5f * (i - 1), 0f, 3f);
            }
            GameObject rotater = New("Rotater", garage.transform, false);
            rotater.transform.localPosition = new Vector3(0f, 0f, 1.5f);
            Add<DecalGarageRotate>(rotater, r => r.pivot = rotater.transform);
            Add<GarageState>(garage, g =>
            {
                g.modelRoot = roots;
                g.rotater = rotater.GetComponent<DecalGarageRotate>();
                // 1400 times the scale: the models keep their size on the rotater
                g.rotaterScale = new[] { 1f / 1400f, 1f / 1400f, 1f / 1400f };
            });

            // Nav shows in garage and its child states, so its Back button stays reachable in the
            // sub-pages. Selection shows only in garage itself.
            GameObject nav = Page("Nav", garage.transform, "garage", StateSearchPattern.StateAndChildren);
            BackButton(nav.transform, core, "BackButton");

            GameObject selection = Page("Selection", garage.transform, "garage", StateSearchPattern.OnlyThisState);
            UIVariationSelection variations = Add<UIVariationSelection>(selection, v => v.liveryButton = LiveryItemTemplate(true));
            // The Paint button calls OnClickLiveryEditorButton on the variation list.
            Persistent(NewButton("Paint", selection.transform, "Paint"), variations, "OnClickLiveryEditorButton");

            GameObject liveries = New("Liveries", garage.transform);
            // Liveries stays active through bike, suit and helmet and their children, which keeps
            // the editor's parent active. The list page shows only in those three states
            // themselves.
            Add<StateActivated>(liveries, s => s.statePattern = new ListeningToStates { states = "bike,suit,helmet", searchPattern = StateSearchPattern.StateAndChildren });
            Add<LiveryState>(liveries);
            GameObject list = Page("List", liveries.transform, "bike,suit,helmet", StateSearchPattern.OnlyThisState);
            TextMeshProUGUI slots = Add<TextMeshProUGUI>(NewUI("Slots", list.transform));
            Button store = NewButton("Store", list.transform, "Store");
            // The store button opens the store through the core controller; the list controller
            // also gets it to show or hide as iapStore.
            Persistent(store, core, "OpenStore");
            UILiveryListController controller = Add<UILiveryListController>(list, l =>
            {
                l.liveryButton = LiveryItemTemplate(false);
                l.addButton = NewLiveryTemplate();
                l.iapCustomLiveryCountLabel = slots;
                l.iapStore = store.gameObject;
            });
            Persistent(NewButton("Delete", list.transform, "Delete"), controller, "DeleteLivery");

            GameObject editor = New("Editor", liveries.transform);
            Add<StateActivated>(editor, s => s.statePattern = new ListeningToStates { states = "editor", searchPattern = StateSearchPattern.OnlyThisState });
            // The editor object is active only in the "editor" state, the state the items' Edit
            // buttons push.
            Add<LiveryEditorState>(editor, e => e.liveryTools = LiveryTools());
        }

        /// <summary>A canvas shown in the given states.</summary>
        private static GameObject Page(string name, Transform parent, string states, StateSearchPattern pattern)
        {
            GameObject go = NewUI(name, parent);
            // Each page gets its own canvas and raycaster, so its buttons take clicks when its
            // state is active.
            Add<StateActivated>(go, s => s.statePattern = new ListeningToStates { states = states, searchPattern = pattern });
            Add<Canvas>(go);
            Add<GraphicRaycaster>(go);
            return go;
        }

        /// <summary>
        /// An item of the variation list (variation: with the bike's stats) or of the livery list
        /// (with its edit button, which opens the editor): a title, a thumbnail, a toggle that selects
        /// it and the buy button of its store item.
        /// </summary>
        private static UILiveryItem LiveryItemTemplate(bool variation)
        {
            return EngineHost.Asset(() =>
            {
                // A null parent makes the template a root object.
                GameObject go = NewUI(variation ? "VariationItem" : "LiveryItem", null);
                TextMeshProUGUI title = Add<TextMeshProUGUI>(NewUI("Title", go.transform));
                RawImage image = Thumbnail(go.transform);
                Toggle select = Add<Toggle>(NewUI("Select", go.transform));
                Add<RadioToggle>(select.gameObject);
                Label(select.transform, "Select");
                GameObject edit = null;
                TMP_InputField name = null;
                if (variation)
                {
                    GameObject stats = NewUI("Stats", go.transform);
                    GameObject row = NewUI("Stat", stats.transform);
                    // The stat row is inactive because UIBikeStats gets it as _template.
                    row.SetActive(false);
                    TextMeshProUGUI label = Add<TextMeshProUGUI>(NewUI("Label", row.transform));
                    Image bar = Add<Image>(NewUI("Bar", row.transform));
                    UIBikeStat stat = Add<UIBikeStat>(row, s =>
                    {
                        // Set assigns the named fields, so the names must match the fields on
                        // UIBikeStat and UIBikeStats.
                        Set(s, "label", label);
                        Set(s, "bar", bar);
                    });
                    Add<UIBikeStats>(stats, s =>
                    {
                        Set(s, "_template", stat);
                        foreach (string range in new[] { "_engineRange", "_speedRange", "_brakeRange", "_handlingRange", "_shieldRange" })
                        {
                            // All five ranges get the same bounds, 0.7 to 1.5.
                            Set(s, range, new Vector2(0.7f, 1.5f));
                        }
                    });
                }
                else
                {
                    Button button = NewButton("Edit", go.transform, "Edit");
                    // Edit pushes "editor" through UIStateController.PushState, which activates
                    // the Editor object built in BuildGarage.
                    Add<UIStateController>(button.gameObject, s => s.stateToPush = "editor");
                    Persistent(button, button.GetComponent<UIStateController>(), "PushState");
                    edit = button.gameObject;
                    name = Add<TMP_InputField>(NewUI("Name", go.transform));
                    // The name field gets an Image as its background.
                    Add<Image>(name.gameObject);
                }
                BuyItem buy = BuyTemplate(go.transform);
                Add<UILiveryItem>(go, i =>
                {
                    i.title = title;
                    i.img = image;
                    i.buy = buy;
                    i.editButton = edit;
                    i.nameInput = name;
                });
                return go;
            }).GetComponent<UILiveryItem>();
        }

        /// <summary>The list's last item (a prefab): a new livery, paid with a free slot or credits.</summary>
        private static GameObject NewLiveryTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("NewLivery", null);
                Add<LocalizedText>(Text("Title", go.transform).gameObject, t => t.key = "new livery");
                RawImage image = Thumbnail(go.transform);
                // The buy template is built under the new-livery item, but UINewLivery only gets
                // the thumbnail.
                BuyTemplate(go.transform);
                Add<UINewLivery>(go, n => n.img = image);
                return go;
            });
        }

        private static RawImage Thumbnail(Transform parent)
        {
            GameObject go = NewUI("Image", parent);
            // Every thumbnail is 128 by 64.
            go.GetComponent<RectTransform>().sizeDelta = new Vector2(128f, 64f);
            return Add<RawImage>(go);
        }

        /// <summary>A store item's buy button with its price and the frame shown when credits are short.</summary>
        private static BuyItem BuyTemplate(Transform parent)
        {
            GameObject go = NewUI("Buy", parent);
            Button buy = NewButton("BuyButton", go.transform, "Buy");
            TextMeshProUGUI price = Add<TextMeshProUGUI>(NewUI("Price", go.transform));
            GameObject noMoney = NewUI("NoMoney", go.transform);
            Add<TextMeshProUGUI>(noMoney).text = "Not enough credits";
            return Add<BuyItem>(go, b =>
            {
                b.buy = buy;
                b.price = price;
                // The price frame is the price label's own object, so hiding the frame hides the
                // price.
                b.priceFrame = price.gameObject;
                b.noMoneyFrame = noMoney;
            });
        }

        /// <summary>LobbyManager's popup and the anchor popups go to, unless the scene has them.</summary>
        private static void BuildPopups()
        {
            // When the scene already has a LobbyManager, neither the popup nor its anchor is
            // built.
            if (Object.FindObjectOfType<LobbyManager>() != null)
            {
                return;
            }
            GameObject messages = NewUI("Messages", null);
            // Sorting order 10 draws the messages above the pages and above the save dialog's 5.
            Add<Canvas>(messages).sortingOrder = 10;
            Add<GraphicRaycaster>(messages);
            // The anchor starts with no canvases to fade.
            Add<UIMessageAnchor>(NewUI("Anchor", messages.transform), a => a.canvasToFade = new List<CanvasGroup>());
            UIPopupController popup = EngineHost.Asset(() =>
            {
                GameObject go = NewUI("Popup", null);
                LocalizedText title = Add<LocalizedText>(Text("Title", go.transform).gameObject, t => t.key = "exit livery editor");
                LocalizedText content = Add<LocalizedText>(Text("Content", go.transform).gameObject);
                Button ok = NewButton("OK", go.transform, "ok");
                Button cancel = NewButton("Cancel", go.transform, "cancel");
                // GetChild(0) is the "Label" text NewButton made, so the OK and Cancel captions
                // get LocalizedText too, with no key set here.
                Add<LocalizedText>(ok.transform.GetChild(0).gameObject);
                Add<LocalizedText>(cancel.transform.GetChild(0).gameObject);
                return Add<UIPopupController>(go, p =>
                {
                    p.title = title;
                    p.content = content;
                    p.okButton = ok;
                    p.cancelButton = cancel;
                }).gameObject;
            }).GetComponent<UIPopupController>();
            Add<LobbyManager>(New("LobbyManager"), l => l.popupTemplate = popup);
        }

        // ---- the livery editor's tools (a prefab LiveryEditorState places before the player) ----

        /// <summary>
        /// The spray gun (outside VR its pointer follows the mouse) with the editor's canvas, the
        /// projector it aims, and the save dialog, on a canvas of its own since the editor's fades
        /// while it is open.
        /// </summary>
        private static GameObject LiveryTools()
        {
            return EngineHost.Asset(() =>
            {
                GameObject tools = New("LiveryTools");
                GameObject sprayGun = New("SprayGun", tools.transform);
                GameObject handle = New("Handle", sprayGun.transform);
                Add<SphereCollider>(handle);
                GameObject gun = New("Gun", sprayGun.transform);
                // ~0 sets every bit, so the pointer hits all layers.
                SprayGunPointer pointer = Add<SprayGunPointer>(New("Pointer", sprayGun.transform), p => p.layers = ~0);
                Add<DecalProjector>(New("Projector", tools.transform), p => p.pointer = pointer);

                // The editor canvas is a child of the spray gun, so it moves with the gun.
                GameObject ui = NewUI("Editor", sprayGun.transform);
                Add<Canvas>(ui);
                Add<GraphicRaycaster>(ui);
                CanvasGroup group = Add<CanvasGroup>(ui);
                // The save dialog is built before the editor because the editor's Exit button is
                // wired to it. The dialog fades the editor canvas through that canvas's group.
                DecalEditorSavePanel save = SaveDialog(tools.transform, group);
                BuildDecalEditor(ui.transform, save);

                Add<SprayGunInteractor>(sprayGun, s =>
                {
                    s.handle = Add<HandHandle>(handle);
                    s.pointer = pointer;
                    s.gunRendererRoot = gun.transform;
                    // These get empty arrays and an empty list rather than nothing.
                    s.toolsRenderer = new GameObject[0];
                    s.toHide = new GameObject[0];
                    s.ui = ui.transform;
                    s.uiScaler = ui.transform;
                    s.freeZone = new List<SphereCollider>();
                });
                return tools;
            });
        }

        private static DecalEditorSavePanel SaveDialog(Transform parent, CanvasGroup fade)
        {
            GameObject go = NewUI("SaveDialog", parent);
            // Sorting order 5 draws the dialog above the editor canvas it fades.
            Add<Canvas>(go).sortingOrder = 5;
            Add<GraphicRaycaster>(go);
            // the title is set before the dialog shows
            LocalizedText title = Add<LocalizedText>(Text("Title", go.transform).gameObject, t => t.key = "exit livery editor");
            GameObject dialog = NewUI("Dialog", go.transform);
            // The dialog starts inactive and is the root the panel shows.
            dialog.SetActive(false);
            DecalEditorSavePanel panel = Add<DecalEditorSavePanel>(go, p =>
            {
                p.root = dialog.transform;
                p.canvasToFade = fade;
                p.sizeContainer = dialog.GetComponent<RectTransform>();
                p.title = title;
            });
            // Save, Discard and Cancel call the panel's methods of the same names.
            Persistent(NewButton("Save", dialog.transform, "Save"), panel, "Save");
            Persistent(NewButton("Discard", dialog.transform, "Discard"), panel, "Discard");
            Persistent(NewButton("Cancel", dialog.transform, "Cancel"), panel, "Cancel");
            return panel;
        }

        /// <summary>
        /// DecalEditorController with its tabs (mode: 0 paint, 1 decals, as MenusMode.Library says,
        /// 2 text, 3 layers), undo and redo, the colours used, the exit button and the colour editor
        /// and keyboard it opens.
        /// </summary>
        private static void BuildDecalEditor(Transform parent, DecalEditorSavePanel save)
        {
            GameObject go = NewUI("DecalEditor", parent);
            GameObject livery = Add<LocalizedText>(Text("LiveryTitle", go.transform).gameObject, t => t.key = "menutitle.editor").gameObject;
            GameObject logo = Text("LogoTitle", go.transform, "Logo editor").gameObject;
            Transform tabs = NewUI("Tabs", go.transform).transform;
            Add<ToggleGroup>(tabs.gameObject);
            // The toggles and panels match by index: toggle i shows panel i.
            string[] names = { "Paint", "Decals", "Text", "Layers" };
            GameObject[] tabToggles = new GameObject[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                tabToggles[i] = Add<Toggle>(NewUI(names[i], tabs)).gameObject;
                Label(tabToggles[i].transform, names[i]);
            }
            Transform panels = NewUI("Panels", go.transform).transform;
            // The library is built first because the paint panel needs it, which also makes it the
            // first child of Panels.
            DecalLibraryController library = LibraryPanel(panels);
            GameObject[] panelObjects =
            {
                PaintPanel(panels, library),
                library.gameObject,
                TextPanel(panels),
                LayerPanel(panels)
            };
            // Moving the library from index 0 to 1 restores the tab order: Paint 0, Decals 1, Text
            // 2, Layers 3.
            panelObjects[1].transform.SetSiblingIndex(1);

            Button undo = NewButton("Undo", go.transform, "Undo");
            Button redo = NewButton("Redo", go.transform, "Redo");
            // Exit does not close the editor itself; it asks the save dialog through TryExit.
            Persistent(NewButton("Exit", go.transform, "Save and exit"), save, "TryExit");
            GameObject used = NewUI("UsedColors", go.transform);
            // The swatch is the template the used-colours list copies.
            Button swatch = ColorButton("Color", used.transform);
            GameObject filter = NewUI("ClickFilter", go.transform);
            Add<Image>(filter);
            // The click filter starts inactive.
            filter.SetActive(false);

            DecalEditorController editor = Add<DecalEditorController>(go, e =>
            {
                e.mainTabs = new Livery.TabController { tabs = tabToggles, panels = panelObjects };
                e.decalLibrary = library;
                // Index 3 is the layer panel in the array above.
                e.layerPanel = panelObjects[3].GetComponent<DecalEditorLayerController>();
                e.usedColors = Add<DecalEditorUserColorsController>(used, u => u.usedColorButtonTemplate = swatch);
                e.undo = Add<UIEvents>(undo.gameObject);
                e.redo = Add<UIEvents>(redo.gameObject);
                e.clickFilter = filter;
                e.liveryEditorTitle = livery;
                e.logoEditorTitle = logo;
                e.keyboard = KeyboardTemplate();
                e.colorEditor = ColorEditorTemplate();
                e.video = TrainingVideo();
                e.trainingVideos = TrainingVideos();
            });
            // These buttons are wired after the editor exists, since Persistent needs its target.
            Persistent(NewButton("Video", go.transform, "Video"), editor, "ShowVideo");
            // Undo and redo also carry the UIEvents the editor was given above.
            Persistent(undo, editor, "Undo");
            Persistent(redo, editor, "Redo");
        }

        private static GameObject PaintPanel(Transform parent, DecalLibraryController library)
        {
            GameObject go = NewUI("Paint", parent);
            Add<DecalEditorPaintController>(go, p =>
            {
                p.decalLibCtrl = library;
                // The paint panel has two colour buttons: one for the main colour and one for the
                // part's.
                p.paintButton = ColorButton("MainColor", go.transform);
                p.partButton = ColorButton("PartColor", go.transform);
            });
            return go;
        }

        /// <summary>The decals: a group at a time, and the player's logos with their tools.</summary>
        private static DecalLibraryController LibraryPanel(Transform parent)
        {
            GameObject go = NewUI("Decals", parent);
            ComboSliderController group = ComboSlider("Group", go.transform);
            Transform items = NewUI("Items", go.transform).transform;
            // One item template, a button holding a RawImage, placed in the item container.
            Button item = Add<Button>(NewUI("Item", items));
            Add<RawImage>(NewUI("Image", item.transform));
            GameObject logoTools = NewUI("LogoTools", go.transform);
            DecalLibraryController library = Add<DecalLibraryController>(go, l =>
            {
                l.groupController = group;
                l.itemContainer = items;
                l.itemTemplate = item;
                l.colorButton = ColorButton("Color", go.transform);
                l.logoTools = logoTools;
            });
            // Each logo tool calls the library method of the same purpose.
            Persistent(NewButton("NewLogo", logoTools.transform, "New logo"), library, "NewLogo");
            Persistent(NewButton("Edit", logoTools.transform, "Edit"), library, "EditLogo");
            Persistent(NewButton("Duplicate", logoTools.transform, "Duplicate"), library, "DuplicateLogo");
            Persistent(NewButton("Delete", logoTools.transform, "Delete"), library, "DeleteLogo");
            return library;
        }

        private static GameObject TextPanel(Transform parent)
        {
            GameObject go = NewUI("Text", parent);
            RawImage preview = Add<RawImage>(NewUI("Preview", go.transform));
            // The fitter is added so the text preview keeps its aspect.
            Add<AspectRatioFitter>(preview.gameObject);
            Add<DecalEditorTextController>(go, t =>
            {
                t.preview = preview;
                t.outlineToggle = Add<Toggle>(NewUI("Outline", go.transform));
                t.underlayToggle = Add<Toggle>(NewUI("Underlay", go.transform));
                t.faceColorButton = ColorButton("FaceColor", go.transform);
                t.outlineColorButton = ColorButton("OutlineColor", go.transform);
                t.underlayColorButton = ColorButton("UnderlayColor", go.transform);
                t.fontController = ComboSlider("Font", go.transform);
            });
            // Labels are added after Add, because the toggles are created in its initialiser and
            // found by their names.
            Label(go.transform.Find("Outline"), "Outline");
            Label(go.transform.Find("Underlay"), "Underlay");
            return go;
        }

        /// <summary>The layers (the first entry makes a new one) and the decals of the selected layer.</summary>
        private static GameObject LayerPanel(Transform parent)
        {
            GameObject go = NewUI("Layers", parent);
            Transform layers = NewUI("LayerList", go.transform).transform;
            // The New layer button is made first, so it is the list's first entry.
            Button create = NewButton("NewLayer", layers, "New layer");
            Transform decals = NewUI("DecalList", go.transform).transform;
            DecalEditorLayerController panel = Add<DecalEditorLayerController>(go, p =>
            {
                p.layerContainer = layers;
                p.decalContainer = decals;
                p.layerControllerTemplate = LayerRowTemplate();
                p.decalControllerTemplate = DecalRowTemplate();
            });
            Persistent(create, panel, "CreateLayer");
            return go;
        }

        private static DecalLayerController LayerRowTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("Layer", null);
                Button select = Add<Button>(NewUI("Select", go.transform));
                TextMeshProUGUI label = Add<TextMeshProUGUI>(NewUI("Name", select.transform));
                // The "*" text marks the selected layer.
                GameObject mark = Text("Selected", go.transform, "*").gameObject;
                return Add<DecalLayerController>(go, l =>
                {
                    // The row's drag handle, visibility toggle and delete button are created in
                    // the initialiser, under the row.
                    l.drag = Add<DragOrderHandler>(NewUI("Drag", go.transform));
                    l.select = select;
                    l.label = label;
                    l.selectedMark = mark;
                    l.visibility = Add<Toggle>(NewUI("Visible", go.transform));
                    l.delete = NewButton("Delete", go.transform, "Delete");
                }).gameObject;
            }).GetComponent<DecalLayerController>();
        }

        private static DecalController DecalRowTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("Decal", null);
                return Add<DecalController>(go, d =>
                {
                    // Each decal row gets its image, drag handle, colour button, three toggles and
                    // a delete button.
                    d.image = Add<RawImage>(NewUI("Image", go.transform));
                    d.drag = Add<DragOrderHandler>(NewUI("Drag", go.transform));
                    d.colorButton = ColorButton("Color", go.transform);
                    d.visibility = Add<Toggle>(NewUI("Visible", go.transform));
                    d.mirror = Add<Toggle>(NewUI("Mirror", go.transform));
                    d.backface = Add<Toggle>(NewUI("Backface", go.transform));
                    d.delete = NewButton("Delete", go.transform, "Delete");
                }).gameObject;
            }).GetComponent<DecalController>();
        }

        /// <summary>The colour editor (a prefab): presets from the colours in use, hue, saturation and value, alpha.</summary>
        private static ColorEditorController ColorEditorTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("ColorEditor", null);
                Button preset = ColorButton("Preset", NewUI("Presets", go.transform).transform);
                GameObject sv = NewUI("SaturationValue", go.transform);
                // The saturation-value area gets a blank material; the picker moves its cursor
                // over this rect.
                Add<Image>(sv).material = Blank("SaturationValue");
                VRImagePicker picker = Add<VRImagePicker>(sv, p =>
                {
                    p.image = sv.GetComponent<RectTransform>();
                    p.cursor = NewUI("Cursor", sv.transform).transform;
                });
                ColorEditorController editor = Add<ColorEditorController>(go, c =>
                {
                    c.colorPresetTemplate = preset;
                    c.hueSlider = Add<Slider>(NewUI("Hue", go.transform));
                    // Alpha starts at 1, fully opaque.
                    c.aSlider = Add<Slider>(NewUI("Alpha", go.transform), s => s.value = 1f);
                    c.colorImage = Add<Image>(NewUI("Color", go.transform));
                    c.colorimageReset = Add<Image>(NewUI("Reset", go.transform));
                    c.svImage = picker;
                });
                // OK calls Validate and Cancel calls Cancel on the colour editor.
                Persistent(NewButton("OK", go.transform, "OK"), editor, "Validate");
                Persistent(NewButton("Cancel", go.transform, "Cancel"), editor, "Cancel");
                return go;
            }).GetComponent<ColorEditorController>();
        }

        /// <summary>The keyboard (a prefab): three rows of keys made from its layout, backspace, enter and the digits switch.</summary>
        private static VRKeyboardController KeyboardTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("Keyboard", null);
                TextMeshProUGUI title = Add<TextMeshProUGUI>(NewUI("Title", go.transform));
                Text display = Add<Text>(NewUI("Display", go.transform));
                List<Transform> rows = new List<Transform>();
                for (int i = 0; i < 3; i++)
                {
                    rows.Add(NewUI("Row" + i, go.transform).transform);
                    Add<HorizontalLayoutGroup>(rows[i].gameObject);
                }
                // One key template in the first row; the rows are filled from the layouts' lines.
                Button key = Add<Button>(NewUI("Key", rows[0]));
                Add<Text>(NewUI("Letter", key.transform));
                // Caps and Backspace sit in the third row, next to the keys made from that row's
                // line.
                Button caps = NewButton("Caps", rows[2], "Caps");
                Button back = NewButton("Backspace", rows[2], "Del");
                Button enter = NewButton("Enter", go.transform, "Enter");
                Button digits = Add<Button>(NewUI("Digits", go.transform));
                Text abc = Add<Text>(NewUI("Label", digits.transform));
                VRKeyboardController keyboard = Add<VRKeyboardController>(go, k =>
                {
                    k.titleLabel = title;
                    k.display = display;
                    k.buttonTemplate = key;
                    k.rows = rows;
                    k.enterKey = enter.transform;
                    k.abc123 = abc;
                    // One English layout of three lines with 10, 9 and 8 characters, for the three
                    // rows. The numpad layout has lines of 10, 3 and 1.
                    k.layouts = new[] { new VRKeyboardController.KeyboardLayout { type = VRKeyboardController.Layout.English, lines = new List<string> { "qwertyuiop", "asdfghjkl", "zxcvbnm$" } } };
                    k.numerical = new VRKeyboardController.KeyboardLayout { type = VRKeyboardController.Layout.Numpad, lines = new List<string> { "1234567890", "-_.", "/" } };
                });
                Persistent(caps, keyboard, "SwitchCaps");
                Persistent(back, keyboard, "Backspace");
                Persistent(enter, keyboard, "Validate");
                // The Digits button switches layouts through SwitchNum; its label is the abc123
                // text.
                Persistent(digits, keyboard, "SwitchNum");
                return go;
            }).GetComponent<VRKeyboardController>();
        }

        /// <summary>A value picker (ComboSliderController): its title, the value shown and the previous and next buttons.</summary>
        private static ComboSliderController ComboSlider(string name, Transform parent)
        {
            GameObject go = NewUI(name, parent);
            TextMeshProUGUI title = Text("Title", go.transform, name);
            // The value label starts as "*".
            TextMeshProUGUI value = Text("Value", go.transform, "*");
            NewButton("Previous", go.transform, "<");
            NewButton("Next", go.transform, ">");
            // The Previous and Next buttons are not handed to the controller here.
            return Add<ComboSliderController>(go, c =>
            {
                c.labelTemplate = title;
                c.valueLabel = value;
            });
        }

        /// <summary>A button whose first child is the swatch the code colours.</summary>
        private static Button ColorButton(string name, Transform parent)
        {
            GameObject go = NewUI(name, parent);
            // The swatch is made before the label, so it is the first child.
            Add<Image>(NewUI("Swatch", go.transform));
            Button button = Add<Button>(go);
            Label(go.transform, name);
            return button;
        }

        private static Button NewButton(string name, Transform parent, string label)
        {
            GameObject go = NewUI(name, parent);
            Add<Image>(go);
            Button button = Add<Button>(go);
            Label(go.transform, label);
            return button;
        }

        private static void Label(Transform parent, string text)
        {
            Text("Label", parent, text);
        }

        private static TextMeshProUGUI Text(string name, Transform parent, string text = null)
        {
            TextMeshProUGUI t = Add<TextMeshProUGUI>(NewUI(name, parent));
            // A null text is allowed and leaves the label empty.
            t.text = text;
            return t;
        }

        private static void Persistent(Button button, Object target, string method)
        {
            // The target's method is named by a string, so that name must match a method on the
            // target.
            EngineHost.AddPersistentListener(button.onClick, target, method);
        }
    }
}
