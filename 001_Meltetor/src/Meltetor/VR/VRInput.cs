/*
 * Keeps a static table of VR triggers keyed by Button and answers press queries from it. Init
 * loads the table once from the defaultMapping asset, either in Awake or on the first query that
 * goes through CheckMapping or GetTriggerByMapping. Update then calls Update on every loaded
 * trigger. The static queries look up a trigger and pass the call on to it, returning false or
 * null when the button is None or has no mapping.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

namespace Meltetor.VR
{
    public class VRInput : JMonoSingleton<VRInput>
    {
        public static bool isVR
        {
            get
            {
                // A new list is filled on each read, and the result is true when at least one
                // display subsystem instance is found.
                List<XRDisplaySubsystem> displays = new List<XRDisplaySubsystem>();
                SubsystemManager.GetInstances(displays);
                return displays.Count > 0;  // 检测VR设备是否连接。
            }
        }
        public static string vrModel
        {
            get { return "oculus"; }       // 脚手架暂时只能支持Oculus设备。
        }

        /// <summary>
        /// Read only in Init, so changing it after the first Init has no effect on the static
        /// tables.
        /// </summary>
        public VRTriggerMap defaultMapping;     // 指定的按键映射配置。在Inspector里指定别的按键具体代表了一个什么含义，它的实际按键值是多少。
                                                // 手柄按键ID参考：https://developer.oculus.com/documentation/unity/unity-ovrinput/?locale=zh_CN

        /// <summary>
        /// 手盘器上可以input的Button按键清单。单个按键代表的是十六进制数，多个组合按键代表的是这些单个按键的值的逻辑或。
        /// 例如：主控制手柄的食指板机键与主控制手柄中间的握持键可以代表组合按键PrimaryIndexTrigger+PrimaryHandTrigger，即8192 + 16384 = 24576。
        /// </summary>
        public enum Button
        {
            /// <summary>
            /// Plain buttons take one bit each, so combinations can be ORed together. The game
            /// names set bits 28 and 29 plus a small number. For example, LeftTrigger is
            /// (1&lt;&lt;28)|(1&lt;&lt;29)|1 = 805306369. Any is ~0, which is all bits set (-1).
            /// </summary>
            None = 0,
            One = 1,
            Two = 1 << 1,
            Three = 1 << 2,
            Four = 1 << 3,
            Start = 1 << 8,
            Back = 1 << 9,
            PrimaryShoulder = 1 << 12,
            PrimaryIndexTrigger = 1 << 13,
            PrimaryHandTrigger = 1 << 14,
            PrimaryThumbstick = 1 << 15,
            PrimaryThumbstickUp = 1 << 16,
            PrimaryThumbstickDown = 1 << 17,
            PrimaryThumbstickLeft = 1 << 18,
            PrimaryThumbstickRight = 1 << 19,
            PrimaryTouchpad = 1 << 10,
            SecondaryShoulder = 1 << 20,
            SecondaryIndexTrigger = 1 << 21,
            SecondaryHandTrigger = 1 << 22,
            SecondaryThumbstick = 1 << 23,
            SecondaryThumbstickUp = 1 << 24,
            SecondaryThumbstickDown = 1 << 25,
            SecondaryThumbstickLeft = 1 << 26,
            SecondaryThumbstickRight = 1 << 27,
            SecondaryTouchpad = 1 << 11,
            DpadUp = 1 << 4,
            DpadDown = 1 << 5,
            DpadLeft = 1 << 6,
            DpadRight = 1 << 7,
            Up = 1 << 28,
            Down = 1 << 29,
            Left = 1 << 30,
            Right = 1 << 31,
            // Names the game uses, each a trigger of its own in the mapping. Up and Down are
            // never pressed together, so these values stand for no combination of buttons.
            LeftTrigger = Up | Down | 1,
            RightTrigger = Up | Down | 2,
            LIndexTrigger = Up | Down | 3,
            RIndexTrigger = Up | Down | 4,
            LHandTrigger = Up | Down | 5,
            RHandTrigger = Up | Down | 6,
            LThumbstickDown = Up | Down | 7,
            RThumbstickDown = Up | Down | 8,
            HAND_LEFT_TRIGGER = Up | Down | 9,
            HAND_RIGHT_TRIGGER = Up | Down | 10,
            HAND_LEFT_GRAB = Up | Down | 11,
            HAND_RIGHT_GRAB = Up | Down | 12,
            HAND_LEFT_SECONDARY = Up | Down | 13,
            HAND_LEFT_TERTIARY = Up | Down | 14,
            HAND_RIGHT_SECONDARY = Up | Down | 15,
            HAND_RIGHT_TERTIARY = Up | Down | 16,
            G_VR_GripLeft = Up | Down | 17,
            G_VR_GripRight = Up | Down | 18,
            LeftDetail = Up | Down | 19,
            RightDetail = Up | Down | 20,
            LTouchClick = Up | Down | 21,
            RTouchClick = Up | Down | 22,
            IndexLTouch = Up | Down | 23,
            IndexRTouch = Up | Down | 24,
            HandLTouch = Up | Down | 25,
            HandRTouch = Up | Down | 26,
            Any = ~0
        }

        // 虚拟手柄设置
        public enum Controller
        {
            None,
            LTouch,
            RTouch
        }

        /// <summary>
        /// These are static, so every instance shares them, and Init rebuilds them.
        /// </summary>
        private static List<VRTrigger> _axisTriggers = new List<VRTrigger>();                    // 存储轴按键，例如扳机三轴数据
        private static List<VRTrigger> _triggers = new List<VRTrigger>();                        // 存储按键输入接口
        private static Dictionary<Button, VRTrigger> _mapping = new Dictionary<Button, VRTrigger>();    // 存储按键输入映射表

        public static List<VRTrigger> AllAxis { get { return _axisTriggers; } }         // 脚手架的接口：		  获取轴按键输入接口
        public static List<VRTrigger> AllButtons { get { return _triggers; } }          // 脚手架的接口：		  获取所有按键输入接口

        protected override void Awake()
        {
            base.Awake();
            Init();
        }

        /// <summary>
        /// This is a per-instance guard, so Init runs its body only once for each component even
        /// though static queries call it again and again.
        /// </summary>
        private bool _ready = false;
        private void Init()
        {
            if (_ready) return;

            _ready = true;

            // The tables are cleared first so that a rebuild replaces the earlier entries instead
            // of adding to them.
            _triggers.Clear();
            _axisTriggers.Clear();
            _mapping.Clear();
            /// 解析按键映射表
            if (defaultMapping != null)
            {
                foreach (VRTrigger t in defaultMapping.triggers)
                {
                    // The first trigger wins. A later trigger with the same mapping is logged and
                    // left out of both lists, so it is never updated or found.
                    if (_mapping.ContainsKey(t.mapping))
                    {
                        Debug.LogError("Duplicate mapping: " + t.mapping);
                        continue;
                    }
                    _mapping[t.mapping] = t;
                    _triggers.Add(t);
                    // Axis triggers also stay in _triggers, so they get updated and appear in
                    // AllButtons as well.
                    if (t.type == VRTrigger.Type.Axis)
                    {
                        _axisTriggers.Add(t);
                    }
                }
            }
        }

        public void Update()
        {
            // Runs over _triggers, so it updates every mapped trigger, axis ones included.
            foreach (VRTrigger t in _triggers)
            {
                t.Update();
            }
		}

        private static bool CheckMapping(Button button)
        {
            // Calling Init through Instance lets static queries work before this object's Awake
            // has run.
            VRInput.Instance.Init();

            // None gives false with no log. Any other button with no entry logs an error. Any has
            // no special case and is found only if a trigger maps to it.
            if (button == Button.None)
            {
                return false;
            }
            if (!_mapping.ContainsKey(button))
            {
                Debug.LogError("No mapping for " + button);
                return false;
            }
            return true;
        }

        // 脚手架的接口：		  根据传入的按键映射ID  获取 相应按键输入接口
        public static VRTrigger GetTrigger(VRInput.Button button)
        {
            if (CheckMapping(button))
            {
                return _mapping[button];
            }
            return null;
        }

        // 脚手架的接口：		  根据传入的按键按键名  获取 相应按键输入接口
        public static VRTrigger GetTriggerByMapping(string mapping)
        {
            // This is a linear search. The enum name is compared without regard to case, so
            // "lefttrigger" finds the LeftTrigger entry. The first match in load order is
            // returned.
            Instance.Init();
            foreach (VRTrigger t in _triggers)
            {
                if (t.mapping.ToString().ToLower() == mapping.ToLower())
                {
                    return t;
                }
            }
            return null;
        }

        public static bool GetDown(Button button)       // 根据按键ID获取按键按下
        {
            // An unmapped or None button reads as not pressed instead of throwing.
            if (!CheckMapping(button))
            {
                return false;
            }
            return _mapping[button].GetDown();
        }

        public static bool GetUp(Button button)         // 根据按键ID获取按键抬起
        {
            // This follows the same rule as GetDown: None or unmapped gives false.
            if (!CheckMapping(button))
            {
                return false;
            }
            return _mapping[button].GetUp();
        }

        public static bool IsDown(Button button)        // 根据按键ID获取按键是否按下
        {
            // This follows the same rule: None or unmapped gives false.
            if (!CheckMapping(button))
            {
                return false;
            }
            return _mapping[button].IsDown();
        }

        public static VRTrigger GetFirstPressed(bool button = true)     // 脚手架的接口：    获取按下第一个VR输入输入
        {
            // No Init is called here. Before any Init the lists are empty and the result is null.
            // With button true, every trigger is checked, axis ones included, in load order. With
            // false, only the axis triggers are checked, and the first one with a nonzero Value is
            // returned.
            if (button)
            {
                foreach (VRTrigger t in VRInput.AllButtons)
                {
                    if (t.IsDown()) return t;
                }
            }
            else
            {
                foreach (VRTrigger t in VRInput.AllAxis)
                {
                    if (t.Value != 0) return t;
                }
            }
            return null;
        }

    }
}
