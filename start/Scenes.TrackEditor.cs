using System.Collections.Generic;
using System.Linq;
using Meltetor.StateMachines;
using Meltetor.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.TrackEditor;
using VRacer.UI.View;

namespace VRacerStart
{
    /// <summary>
    /// The track editor (ui state trackeditor): the list of the player's tracks
    /// (UITrackEditorListController: new, edit, delete, rename) and, in its first child state
    /// (edittrack), the editor: SequenceEditor with the gizmos' view (GizmoDisplay on a camera
    /// looking down on the track, GizmoManager, the VR controllers' GizmoManagerVRController) and
    /// the tablet UITrackEditorInit places once the track manager has unloaded the last track
    /// (UITrackEditorController with its layout, pickup, border, prop and publish panels). The
    /// custom tracks' data (CustomTrackManager's settings and skin) is in the boot scene; the
    /// "CustomTrack" scene the race loads holds the track limit: CustomTrackManager builds the road.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// The "CustomTrack" scene: the track limit under all the ground a custom track can cover
        /// (a bike is out of the track where none is below it); the road, its colliders and its
        /// start are built by CustomTrackManager before the scene loads.
        /// </summary>
        private static void BuildCustomTrack()
        {
            GameObject limit = New("TrackLimit");
            limit.layer = LayerMask.NameToLayer("TrackLimit");
            limit.transform.position = new Vector3(0f, -500f, 0f);
            Add<BoxCollider>(limit, c => c.size = new Vector3(10000f, 1f, 10000f));
        }

        /// <summary>
        /// CustomTrackManager's data: its settings with blank materials, the camera its thumbnails
        /// are rendered with, and the one skin (id 0): the road and border profiles
        /// (Settings/TrackEditorProfile.json), a blank start line and one prop.
        /// </summary>
        private static void CustomTrackData(CustomTrackManager m)
        {
            TrackEditorSettings settings = ScriptableObject.CreateInstance<TrackEditorSettings>();
            settings.trackPreviewMaterial = Blank("TrackPreview");
            settings.trackThumbnailMaterial = Blank("TrackThumbnail");
            settings.trackEditorMaterial = Blank("TrackEditor");
            settings.trackEditorBorderMaterial = Blank("TrackEditorBorder");
            m.settings = settings;
            m.trackPreviewCamera = Add<Camera>(New("TrackPreviewCamera", m.transform));
            m.trackPreviewCamera.enabled = false;

            TrackEditorProfile profile = Load<TrackEditorProfile>("Settings/TrackEditorProfile");
            foreach (TrackEditorProfile.Profile p in profile.trackProfiles.Concat(profile.borderProfiles))
            {
                p.parts.ForEach(part => part.material = Blank("TrackProfile"));
            }
            CustomTrackSkin skin = ScriptableObject.CreateInstance<CustomTrackSkin>();
            skin.profile = profile;
            skin.startLine = EngineHost.Asset(() => New("StartLine"));
            skin.propsLibrary.Add(new CustomTrackSkin.Prop { id = 0, prefab = EngineHost.Asset(() => GameObject.CreatePrimitive(PrimitiveType.Cube)).transform });
            m.skins = ScriptableObject.CreateInstance<CustomTrackSkinList>();
            m.skins.list = new List<CustomTrackSkin> { skin };
        }

        private static void BuildTrackEditor(Transform states)
        {
            // the editor is up in the list too, so the tablet it serves is closed (as a race is
            // loaded) before it goes; it sits where the menu puts the player's view
            GameObject editor = New("TrackEditor", states);
            Add<StateActivated>(editor, s => s.statePattern = new ListeningToStates { states = "trackeditor", searchPattern = StateSearchPattern.StateAndChildren });
            editor.transform.localPosition = Globals.UiRootPosition;
            Add<TrackReplayRibbon>(editor, r => r.material = Blank("ReplayRibbon"));
            Add<SequenceEditor>(editor, s =>
            {
                Set(s, "_editedTrack", new CustomTrackFormat());
                s.racelineMaterial = Blank("Raceline");
                s.furnitureMaterial = Blank("Furniture");
            });

            GameObject list = Page("TrackList", states, "trackeditor", StateSearchPattern.OnlyThisState);
            // back to the menu, also after Edit then the editor's Exit
            BackButton(list.transform, Add<UIStateController>(list, s => s.stateToPush = "selectmode"), "PushState");
            Add<UITrackEditorListController>(list, l =>
            {
                l.trackButton = CustomTrackItemTemplate();
                l.trackRoot = New("TrackPreview", list.transform).transform;
                l.newTrack = LabelledButton(list.transform, "New");
                l.editTrack = LabelledButton(list.transform, "Edit");
                l.deleteTrack = LabelledButton(list.transform, "Delete");
            });

            GameObject edit = New("EditTrack", states);
            Add<StateActivated>(edit, s => s.statePattern = new ListeningToStates { states = "edittrack", searchPattern = StateSearchPattern.OnlyThisState });
            Add<TrackEditorLoadingState>(edit);
            Add<UITrackEditorInit>(edit, i => i.tablet = Tablet());
        }

        /// <summary>
        /// The gizmos' view, in the view's rig (the track loader leaves its cameras on): a camera
        /// high above the editor's track, looking down, that draws the gizmos (GizmoDisplay) and
        /// picks them with the mouse (GizmoManager), or in VR with the controllers (GizmoManagerVRController).
        /// </summary>
        private static void BuildGizmoView(Transform rig)
        {
            GameObject view = New("TrackEditorView", rig);
            // looking down at 60° across the track's lines, so that the height, bank and slope
            // gizmos' drag planes face it; it sees the ground about (-200, 0, 100) in its middle
            view.transform.localPosition = new Vector3(-527f, 800f, -227f);
            view.transform.localRotation = Quaternion.Euler(60f, 45f, 0f);
            Camera camera = Add<Camera>(view);
            camera.orthographic = true;
            camera.orthographicSize = 450f;
            camera.farClipPlane = 2000f;
            Add<GizmoDisplay>(view, d =>
            {
                d.line = d.lineOverlay = Shader.Find("Unlit/Color");
                d.sphere = d.sphereOverlay = Shader.Find("Unlit/Color");
            });
            Add<GizmoCamera>(view);
            Add<GizmoManager>(view);
            Add<GizmoManagerVRController>(view);
        }

        /// <summary>A track of the editor's list (a prefab): the toggle that selects it, its name (edited in place), author, thumbnail, favourite and rating.</summary>
        private static UICustomTrackItem CustomTrackItemTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("CustomTrack", null);
                Add<Image>(go);
                Add<Toggle>(go);
                Add<RadioToggle>(go);
                TMP_InputField name = Add<TMP_InputField>(NewUI("Name", go.transform));
                Add<Image>(name.gameObject);
                GameObject rating = NewUI("Rating", go.transform);
                return Add<UICustomTrackItem>(go, i =>
                {
                    i.title = Text("Title", go.transform);
                    i.author = Text("Author", go.transform);
                    i.favorite = Add<Toggle>(NewUI("Favorite", go.transform));
                    i.img = Thumbnail(go.transform);
                    i.rating = Add<Image>(NewUI("Stars", rating.transform));
                    i.nameInput = name;
                }).gameObject;
            }).GetComponent<UICustomTrackItem>();
        }

        /// <summary>
        /// The editor's tablet (a prefab): undo, redo, save, play and exit, the edit mode and
        /// display switches, and the tabs with their panels: layout (segments, widths, profiles),
        /// pickups, borders, props and publish; borders and props open once the track is closed.
        /// </summary>
        private static GameObject Tablet()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("Tablet", null);
                Add<Canvas>(go);
                Add<GraphicRaycaster>(go);
                UITrackEditorController controller = Add<UITrackEditorController>(go);
                foreach (string method in new[] { "Undo", "Redo", "Save", "Exit" })
                {
                    MenuButton(go.transform, method, controller, method);
                }
                Button play = MenuButton(go.transform, "Play", controller, "PlayTest");

                Transform tabs = NewUI("Tabs", go.transform).transform;
                string[] names = { "Layout", "Pickups", "Borders", "Props", "Publish" };
                GameObject[] tabToggles = new GameObject[names.Length];
                GameObject[] panels = new GameObject[names.Length];
                for (int i = 0; i < names.Length; i++)
                {
                    tabToggles[i] = NewUI(names[i], tabs);
                    Text("Locked", tabToggles[i].transform, "closed track only").gameObject.SetActive(false);
                    Add<Toggle>(tabToggles[i]);
                    Label(tabToggles[i].transform, names[i]);
                    panels[i] = NewUI(names[i] + "Panel", go.transform);
                }
                LayoutPanel(panels[0]);
                UITrackEditorPickupPanelController pickups = PickupPanel(panels[1]);
                BordersPanel(panels[2]);
                PropsPanel(panels[3]);
                UiTrackEditorPublishPanelController publish = Add<UiTrackEditorPublishPanelController>(panels[4], p => p.tip = Text("Tip", panels[4].transform));
                MenuButton(panels[4].transform, "Publish", publish, "Publish");

                controller.modeSlider = ComboSlider(go.transform, "EditMode");
                controller.raceLineDisplay = ComboSlider(go.transform, "RaceLine");
                controller.replayDisplay = ComboSlider(go.transform, "Replay");
                controller.furnitureDisplay = ComboSlider(go.transform, "Furniture");
                controller.playButton = Add<UIStateController>(play.gameObject, s =>
                {
                    s.stateMachine = "game";
                    s.stateToPush = "loading";
                    s.stateMachineToPin = "ui";
                });
                controller.tabController = Add<TabController>(go, t =>
                {
                    t.tabs = tabToggles;
                    t.panels = panels;
                });
                controller.pickupPanel = pickups;
                controller.togglesActiveWhenTrackLooped = new Selectable[] { tabToggles[2].GetComponent<Toggle>(), tabToggles[3].GetComponent<Toggle>() };
                return go;
            });
        }

        /// <summary>The layout panel: add a straight (or curve), loop or jump after the selected segment, remove it, select, copy it to the next, its widths and its profile.</summary>
        private static void LayoutPanel(GameObject panel)
        {
            UITrackEditorController controller = panel.GetComponentInParent<UITrackEditorController>();
            string[] types = { "AddStraight", "AddLoop", "AddJump" };
            for (int type = 0; type < types.Length; type++)
            {
                MenuButton(panel.transform, types[type], controller, "Add", type);
            }
            foreach (string method in new[] { "Remove", "Previous", "Next", "CopyToNext" })
            {
                MenuButton(panel.transform, method, controller, method);
            }
            Add<UITrackEditorLayoutPanelController>(panel, p =>
            {
                p.leftWidthSlider = FloatSlider(panel.transform, "LeftBorder");
                p.trackWidthSlider = FloatSlider(panel.transform, "TrackWidth");
                p.rightWidthSlider = FloatSlider(panel.transform, "RightBorder");
            });
            GameObject profiles = NewUI("Profiles", panel.transform);
            Add<ToggleGroup>(profiles);
            Add<UITrackProfileList>(profiles, l =>
            {
                l.container = profiles.transform;
                l.template = ToggleItem<UITrackProfileItem>("Profile");
            });
        }

        /// <summary>A width picker (ComboFloatSliderController): its slider and the previous and next buttons.</summary>
        private static ComboFloatSliderController FloatSlider(Transform parent, string name)
        {
            GameObject go = NewUI(name, parent);
            GameObject slider = NewUI("Slider", go.transform);
            Add<Slider>(slider);
            Add<SliderEvents>(slider);
            ComboFloatSliderController combo = Add<ComboFloatSliderController>(go);
            MenuButton(go.transform, "Previous", combo, "Previous");
            MenuButton(go.transform, "Next", combo, "Next");
            return combo;
        }

        /// <summary>
        /// The pickup panel: the help shown while no pickup row is selected (a row is added where
        /// the empty track is clicked: the VR trigger, or the A key outside VR), and the selected
        /// row's inspector: its count, its slots (turbo, weapon or empty) and its removal.
        /// </summary>
        private static UITrackEditorPickupPanelController PickupPanel(GameObject panel)
        {
            GameObject inspector = NewUI("Inspector", panel.transform);
            Transform slots = NewUI("Slots", inspector.transform).transform;
            GameObject slot = NewUI("Slot", slots);
            UIPickupButton button = Add<UIPickupButton>(slot, b => b.label = Text("Label", slot.transform));
            Add<Image>(slot);
            Persistent(Add<Button>(slot), button, "Click");
            UITrackEditorPickupPanelController pickups = Add<UITrackEditorPickupPanelController>(panel, p =>
            {
                p.inspector = inspector;
                p.helpMessage = Text("Help", panel.transform, "click the track to add pickups").gameObject;
                p.countController = ComboSlider(inspector.transform, "Count");
                p.pickupButton = button;
            });
            MenuButton(inspector.transform, "RemovePickup", pickups, "RemovePickup");
            return pickups;
        }

        /// <summary>The borders panel: the left, centre and right furniture of the selected stretch, split and removed.</summary>
        private static void BordersPanel(GameObject panel)
        {
            UITrackEditorController controller = panel.GetComponentInParent<UITrackEditorController>();
            string[] sides = { "Left", "Center", "Right" };
            for (int side = 0; side < sides.Length; side++)
            {
                GameObject list = NewUI(sides[side], panel.transform);
                int s = side;
                Add<UITrackBorderFurnitureList>(list, l =>
                {
                    l.side = s;
                    l.container = list.transform;
                    l.template = ToggleItem<UITrackBorderFurnitureItem>("Furniture");
                });
            }
            MenuButton(panel.transform, "Split", controller, "SplitFurnitureSegment");
            MenuButton(panel.transform, "RemoveStretch", controller, "RemoveFurnitureSegment");
        }

        /// <summary>The props panel: the skin's props (one is chosen), added to the track and the selected one removed.</summary>
        private static void PropsPanel(GameObject panel)
        {
            UITrackEditorFurniturePanelController props = Add<UITrackEditorFurniturePanelController>(panel);
            GameObject list = NewUI("Library", panel.transform);
            Add<UITrackPropList>(list, l =>
            {
                l.container = list.transform;
                l.template = ToggleItem<UITrackPropItem>("Prop");
            });
            MenuButton(panel.transform, "AddProp", props, "Add");
            MenuButton(panel.transform, "RemoveProp", props, "RemoveSelected");
        }

        /// <summary>An item of a panel's list (a prefab): a toggle with its label.</summary>
        private static T ToggleItem<T>(string name) where T : Component
        {
            return EngineHost.Asset(() =>
            {
                GameObject item = NewUI(name, null);
                Add<Toggle>(item);
                Add<RadioToggle>(item);
                Label(item.transform, name);
                return Add<T>(item).gameObject;
            }).GetComponent<T>();
        }

        // ---- the host's view of the gizmos ----

        /// <summary>
        /// The gizmos the editor shows, one a line: their kind, the segment (or editor) they belong
        /// to and where their handle is on the screen, in fractions from its lower left corner, as
        /// the mouse event takes them.
        /// </summary>
        public static string Gizmos()
        {
            if (!GizmoManager.Exists)
            {
                return "";
            }
            Camera camera = GizmoDisplay.Instance.Camera;
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            foreach (BaseGizmo g in (List<BaseGizmo>)EngineHost.Get(GizmoManager.Instance, "gizmos"))
            {
                Vector3 p = camera.WorldToScreenPoint(g.Handle.position);
                text.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2:F3} {3:F3}", g.GetType().Name, g.parent != null ? g.parent.name : "-", p.x / UnityEngine.Screen.width, p.y / UnityEngine.Screen.height));
            }
            return text.ToString();
        }
    }
}
