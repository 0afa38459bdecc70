/*
 * Builds an input action asset from embedded JSON and caches its map and actions in the
 * constructor. Whole-asset operations (enable, disable, masks, device filters, lookup,
 * enumeration) forward to the asset. Per-action access goes through the PlayerActions view, which
 * reads the cached fields. After Dispose destroys the asset, neither the wrapper nor any
 * PlayerActions taken from it may be used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

/// <summary>
/// Wrapper of the SticksInput actions, in the shape the Input System generates for an
/// .inputactions asset: the asset is built from its JSON, each action map is a property holding
/// its actions. One map, Player, for a gamepad: the two sticks, the triggers as one axis (left
/// trigger negative, right trigger positive) and the four face buttons.
/// </summary>
public class SticksInput : IInputActionCollection2, IDisposable
{
    public InputActionAsset asset { get; }

    public SticksInput()
    {
        // The map name, action names and binding action names here must match the strings looked
        // up below. TriggerStick is bound through a 1DAxis composite whose negative and positive
        // parts are the two triggers, so it reads one value from -1 to 1.
        asset = InputActionAsset.FromJson(@"{
    ""name"": ""SticksInput"",
    ""maps"": [
        {
            ""name"": ""Player"",
            ""id"": ""5d3f8a52-7c1e-4d0b-9a61-2f4e8b0c7a11"",
            ""actions"": [
                { ""name"": ""LeftStick"", ""type"": ""Value"", ""id"": ""a1c2e3f4-0b1d-4e5f-8a9b-1c2d3e4f5a01"", ""expectedControlType"": ""Vector2"", ""processors"": """", ""interactions"": """" },
                { ""name"": ""RightStick"", ""type"": ""Value"", ""id"": ""a1c2e3f4-0b1d-4e5f-8a9b-1c2d3e4f5a02"", ""expectedControlType"": ""Vector2"", ""processors"": """", ""interactions"": """" },
                { ""name"": ""TriggerStick"", ""type"": ""Value"", ""id"": ""a1c2e3f4-0b1d-4e5f-8a9b-1c2d3e4f5a03"", ""expectedControlType"": ""Axis"", ""processors"": """", ""interactions"": """" },
                { ""name"": ""A"", ""type"": ""Button"", ""id"": ""a1c2e3f4-0b1d-4e5f-8a9b-1c2d3e4f5a04"", ""expectedControlType"": ""Button"", ""processors"": """", ""interactions"": """" },
                { ""name"": ""B"", ""type"": ""Button"", ""id"": ""a1c2e3f4-0b1d-4e5f-8a9b-1c2d3e4f5a05"", ""expectedControlType"": ""Button"", ""processors"": """", ""interactions"": """" },
                { ""name"": ""X"", ""type"": ""Button"", ""id"": ""a1c2e3f4-0b1d-4e5f-8a9b-1c2d3e4f5a06"", ""expectedControlType"": ""Button"", ""processors"": """", ""interactions"": """" },
                { ""name"": ""Y"", ""type"": ""Button"", ""id"": ""a1c2e3f4-0b1d-4e5f-8a9b-1c2d3e4f5a07"", ""expectedControlType"": ""Button"", ""processors"": """", ""interactions"": """" }
            ],
            ""bindings"": [
                { ""name"": """", ""id"": ""b2d3f4a5-1c2e-4f6a-9b0c-2d3e4f5a6b01"", ""path"": ""<Gamepad>/leftStick"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""LeftStick"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""id"": ""b2d3f4a5-1c2e-4f6a-9b0c-2d3e4f5a6b02"", ""path"": ""<Gamepad>/rightStick"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""RightStick"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": ""1D Axis"", ""id"": ""b2d3f4a5-1c2e-4f6a-9b0c-2d3e4f5a6b03"", ""path"": ""1DAxis"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""TriggerStick"", ""isComposite"": true, ""isPartOfComposite"": false },
                { ""name"": ""negative"", ""id"": ""b2d3f4a5-1c2e-4f6a-9b0c-2d3e4f5a6b04"", ""path"": ""<Gamepad>/leftTrigger"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""TriggerStick"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""positive"", ""id"": ""b2d3f4a5-1c2e-4f6a-9b0c-2d3e4f5a6b05"", ""path"": ""<Gamepad>/rightTrigger"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""TriggerStick"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": """", ""id"": ""b2d3f4a5-1c2e-4f6a-9b0c-2d3e4f5a6b06"", ""path"": ""<Gamepad>/buttonSouth"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""A"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""id"": ""b2d3f4a5-1c2e-4f6a-9b0c-2d3e4f5a6b07"", ""path"": ""<Gamepad>/buttonEast"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""B"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""id"": ""b2d3f4a5-1c2e-4f6a-9b0c-2d3e4f5a6b08"", ""path"": ""<Gamepad>/buttonWest"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""X"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""id"": ""b2d3f4a5-1c2e-4f6a-9b0c-2d3e4f5a6b09"", ""path"": ""<Gamepad>/buttonNorth"", ""interactions"": """", ""processors"": """", ""groups"": """", ""action"": ""Y"", ""isComposite"": false, ""isPartOfComposite"": false }
            ]
        }
    ],
    ""controlSchemes"": []
}");
        // Player
        m_Player = asset.FindActionMap("Player", throwIfNotFound: true);
        // throwIfNotFound makes a renamed or removed action fail here in the constructor, instead
        // of leaving a null field that fails later on first use.
        m_Player_LeftStick = m_Player.FindAction("LeftStick", throwIfNotFound: true);
        m_Player_RightStick = m_Player.FindAction("RightStick", throwIfNotFound: true);
        m_Player_TriggerStick = m_Player.FindAction("TriggerStick", throwIfNotFound: true);
        m_Player_A = m_Player.FindAction("A", throwIfNotFound: true);
        m_Player_B = m_Player.FindAction("B", throwIfNotFound: true);
        m_Player_X = m_Player.FindAction("X", throwIfNotFound: true);
        m_Player_Y = m_Player.FindAction("Y", throwIfNotFound: true);
    }

    /// <summary>
    /// Destroys the asset the constructor created. The cached map and actions belong to it.
    /// </summary>
    public void Dispose()
    {
        UnityEngine.Object.Destroy(asset);
    }

    /// <summary>
    /// A mask set here applies to every binding of every action in the asset; null removes the
    /// mask.
    /// </summary>
    public InputBinding? bindingMask
    {
        get => asset.bindingMask;
        set => asset.bindingMask = value;
    }

    /// <summary>
    /// Limits the asset's actions to the given devices; null lets them use any device.
    /// </summary>
    public ReadOnlyArray<InputDevice>? devices
    {
        get => asset.devices;
        set => asset.devices = value;
    }

    /// <summary>
    /// Empty for this asset, since its JSON lists no control schemes.
    /// </summary>
    public ReadOnlyArray<InputControlScheme> controlSchemes => asset.controlSchemes;

    public bool Contains(InputAction action)
    {
        return asset.Contains(action);
    }

    /// <summary>
    /// Yields every action of every map in the asset, here the seven Player actions.
    /// </summary>
    public IEnumerator<InputAction> GetEnumerator()
    {
        return asset.GetEnumerator();
    }

    /// <summary>
    /// The non-generic form forwards to the generic enumerator above.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Enables every map of the asset; the actions report values and fire callbacks only while
    /// enabled.
    /// </summary>
    public void Enable()
    {
        asset.Enable();
    }

    public void Disable()
    {
        asset.Disable();
    }

    public IEnumerable<InputBinding> bindings => asset.bindings;

    /// <summary>
    /// Searches the whole asset by name or id and returns null when nothing matches, unless
    /// throwIfNotFound is set.
    /// </summary>
    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
    {
        return asset.FindAction(actionNameOrId, throwIfNotFound);
    }

    /// <summary>
    /// Returns the index of the first binding matching the mask, or -1 if none, and passes out the
    /// action that owns it.
    /// </summary>
    public int FindBinding(InputBinding bindingMask, out InputAction action)
    {
        return asset.FindBinding(bindingMask, out action);
    }

    // Player
    private readonly InputActionMap m_Player;
    /// <summary>
    /// Cached once in the constructor and readonly after, so each property read below is a field
    /// read, not a lookup by name.
    /// </summary>
    private readonly InputAction m_Player_LeftStick;
    private readonly InputAction m_Player_RightStick;
    private readonly InputAction m_Player_TriggerStick;
    private readonly InputAction m_Player_A;
    private readonly InputAction m_Player_B;
    private readonly InputAction m_Player_X;
    private readonly InputAction m_Player_Y;

    /// <summary>
    /// A struct view holding only the wrapper reference. Copies are cheap and all read the same
    /// cached actions.
    /// </summary>
    public struct PlayerActions
    {
        private SticksInput m_Wrapper;

        public PlayerActions(SticksInput wrapper)
        {
            m_Wrapper = wrapper;
        }

        public InputAction LeftStick => m_Wrapper.m_Player_LeftStick;
        public InputAction RightStick => m_Wrapper.m_Player_RightStick;
        public InputAction TriggerStick => m_Wrapper.m_Player_TriggerStick;
        public InputAction A => m_Wrapper.m_Player_A;
        public InputAction B => m_Wrapper.m_Player_B;
        public InputAction X => m_Wrapper.m_Player_X;
        public InputAction Y => m_Wrapper.m_Player_Y;

        /// <summary>
        /// Returns the Player map itself, so a caller can enable or disable just this map rather
        /// than the whole asset.
        /// </summary>
        public InputActionMap Get()
        {
            return m_Wrapper.m_Player;
        }
    }

    /// <summary>
    /// Each read makes a new struct around this wrapper; holding one or reading this property again
    /// gives the same actions.
    /// </summary>
    public PlayerActions Player => new PlayerActions(this);
}
