/*
 * Gaze-driven name entry for VR. Letters sit on an ellipse around the canvas centre; the camera's
 * forward ray is projected onto the canvas, and its angle picks the hovered letter. A selector
 * button placed on that letter is clicked through the gaze input module, which appends a
 * character, deletes one or switches alphabet. Selection is locked after each alphabet change
 * until the letters finish sliding out and the gaze has come back near the centre.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VRTextInput : UIBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private bool _inside;

    [Header("UI ELements")] public Canvas root;
    public Text simpleLetter;
    public Text result;
    public Text resultTip;
    public Text tooltip;
    public LetterHighLight selector;
    public Transform gazeDot;
    public GameObject nextAlphabetButton;
    public GameObject delButton;
    public GameObject validateButton;

    public float gazeReturnedToCenterLimit = 200f;
    public float letterCircleRadius = 240f;
    public float squashFactor = 1.25f;
    public float highLightDistance = 150;
    public Color cDark = new Color(0.25f, 0.25f, 0.25f, 1);
    public Color cLight = Color.grey;

    [Header("Alphabet")] public string[] alphabet = new[]
    {
        "ABCDEFGHIJKLMNOPQRSTUVWXYZ",
        "1234567890"
    };

    /// <summary>
    /// Starts at -1 so that setting 0 in Start counts as a change and lays out the first alphabet.
    /// </summary>
    private int _alphabetIndex = -1;
    private CircleLetters _display;
    private const string DELETE = "Del";

    public string playerPrefKey = "VRInputName";
    public int maxInputLength = 12;
    public int minInputLength = 3;
    public UnityEngine.UI.Button.ButtonClickedEvent onValidate;
    private bool _enableGazeSelect;

    private bool _gazeReturnedToCenter;
    private VRGazeInputModule _vrGaze;

    protected int AlphabetIndex
    {
        get => _alphabetIndex;
        set
        {
            // The index wraps with modulo, so with two alphabets index 2 shows the letters again.
            // No special characters are passed, so each ring holds only that alphabet's
            // characters. Gaze selection comes back only through the tween callback.
            if (_alphabetIndex != value)
            {
                _alphabetIndex = value;
                _enableGazeSelect = false;
                _gazeReturnedToCenter = false;
                selector.gameObject.SetActive(false);
                gazeDot.gameObject.SetActive(false);
                if (_display != null)
                    _display.SetAlphabet(alphabet[_alphabetIndex % alphabet.Length], null,
                        () => { _enableGazeSelect = true; });
            }
        }
    }

    protected override void Start()
    {
        // _display must exist before AlphabetIndex is set, or the setter skips the layout.
        _display = new CircleLetters(simpleLetter, letterCircleRadius, squashFactor);
        AlphabetIndex = 0;
        base.Start();
        SetResult("");
        SetResult(Globals.Profile.name);
        selector.onClick.AddListener(ValidateLetter);

        CircleLetters.cDark = cDark;
        CircleLetters.cLight = cLight;
    }

    private int _currentlySelected;

    public void LateUpdate()
    {
        // While another input module is current, the cast yields null and gaze handling stays off.
        if (_vrGaze == null)
            _vrGaze = EventSystem.current.currentInputModule as VRGazeInputModule;
        if (_vrGaze != null && _enableGazeSelect)
            CheckGaze();
    }

    private void CheckGaze()
    {
        // The canvas plane is hit with the camera's forward ray; on a miss the point stays at the
        // centre.
        Plane p = new Plane(transform.forward, transform.position);
        Vector3 selectorPos = Vector3.zero;
        float dist;
        Ray ray = new Ray(Globals.Camera.transform.position, Globals.Camera.transform.forward);
        if (p.Raycast(ray, out dist))
        {
            selectorPos =
                transform.InverseTransformPoint(Globals.Camera.transform.TransformPoint(dist * Vector3.forward));
        }

        // Depth is dropped, and the dot shows this point before unsquashing.
        selectorPos.z = 0;
        gazeDot.transform.localPosition = selectorPos;
        // Multiplying y undoes the vertical squash used by GetPosition, so the ellipse is measured
        // as a circle; the centre limit below works in these units.
        selectorPos.y *= squashFactor;
        var r = selectorPos.magnitude;
        selectorPos = selectorPos.normalized;
        // The angle is measured from the left and matches GetPosition. Gaze to the right gives
        // acos(-1), which is 180 degrees or 0.5; with 26 letters that rounds to index 13, N, and
        // with the digits to index 5, "6".
        float a = Mathf.Acos(-selectorPos.x) * Mathf.Rad2Deg;
        if (selectorPos.y < 0)
            a = 360 - a;

        bool isOnCenter = true;
        gazeDot.gameObject.SetActive(isOnCenter);
        // Once the gaze comes within the limit, it counts as returned until the next alphabet
        // change.
        if (r < gazeReturnedToCenterLimit)
            _gazeReturnedToCenter = true;
        if (isOnCenter)
        {
            int hovered = _display.GetPointedLetterIndex(a / 360);
            // The selector takes clicks only when the hovered letter was already the selection, so
            // a click cannot land on the step the letter changes.
            selector.GetComponent<Graphic>().raycastTarget = (hovered == _currentlySelected);
            if (_currentlySelected != hovered)
            {
                _display.HighLightLetter(hovered);
                _currentlySelected = hovered;
            }

            // Hidden until a letter is hovered and the gaze has been back to the centre.
            selector.gameObject.SetActive(_currentlySelected >= 0 && _gazeReturnedToCenter);
            selector.transform.localPosition = _display.GetPosition(letterCircleRadius,
                (float) _currentlySelected / _display.Length);
            // Fades with the dot's distance: 75 units away with highLightDistance 150 gives
            // opacity 0.5, and 150 or more gives 0.
            selector.opacity = 1 - Mathf.Clamp01((selector.transform.localPosition -
                                                  gazeDot.transform.localPosition).magnitude / highLightDistance);
        }
        else
            selector.gameObject.SetActive(false);
    }

    public void OnDrawGizmos()
    {
        if (_inside && _vrGaze != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(Globals.Camera.transform.position, _vrGaze.CurrentRaycast.worldPosition);
        }
    }


    private void ValidateLetter()
    {
        var chars = _display.GetPointedLetter(_currentlySelected);
        if (chars.Length == 1)
        {
            // At max length the last character is replaced: with 12 allowed, "ABCDEFGHIJKL" plus M
            // becomes "ABCDEFGHIJKM".
            if (result.text.Length == maxInputLength)
                result.text = result.text.Substring(0, maxInputLength - 1);
            SetResult(result.text + chars);
        }
        else if (chars == DELETE)
            DeleteLastLetter();
        else
        {
            // Any other multi-character entry moves to the next alphabet.
            AlphabetIndex++;
        }

        resultTip.text = result.text;
        tooltip.gameObject.SetActive(string.IsNullOrEmpty(result.text));
        delButton.SetActive(string.IsNullOrEmpty(result.text) == false);
        validateButton.SetActive(result.text.Length >= minInputLength);
    }

    public void DeleteLastLetter()
    {
        if (string.IsNullOrEmpty(result.text) == false)
            SetResult(result.text.Substring(0, result.text.Length - 1));
    }

    /// <summary>
    /// The tooltip shows only when the text is empty, delete only when it is not, and validate from
    /// minInputLength characters.
    /// </summary>
    private void SetResult(string text)
    {
        result.text = text;
        resultTip.text = text;
        tooltip.gameObject.SetActive(string.IsNullOrEmpty(result.text));
        delButton.SetActive(string.IsNullOrEmpty(result.text) == false);
        validateButton.SetActive(result.text.Length >= minInputLength);
    }

    public void ValidateName()
    {
        Globals.Profile.SetName(result.text);
        onValidate.Invoke();
    }

    public void SelectNextAlphabet()
    {
        AlphabetIndex++;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _inside = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _inside = false;
    }


    /// <summary>
    /// Owns the Text labels on the ring: the template passed in is slot 0, and extra slots are
    /// clones placed under the same parent.
    /// </summary>
    private class CircleLetters
    {
        private string _alphabet;
        private string[] _specialChars;
        private readonly List<Text> _letters = new List<Text>();
        private int _currentlySelected = -1;

        public int CurrentlySelected
        {
            get => _currentlySelected;
            set => _currentlySelected = value;
        }

        private float _radius;
        private float _squashFactor;
        private bool _enableSelect;

        public bool EnableSelect => _enableSelect;

        public int Length => _alphabet.Length + (_specialChars != null ? _specialChars.Length : 0);

        public static Color cDark;
        public static Color cLight;


        public CircleLetters(Text template, float radius, float squashFactor)
        {
            _squashFactor = squashFactor;
            _letters.Add(template);
            _radius = radius;
        }

        public void SetAlphabet(string alphabet, string[] specialChars, TweenCallback callback)
        {
            _specialChars = specialChars;
            _alphabet = alphabet;
            // Surplus labels are detached and destroyed from the end, so slot 0 is kept while at
            // least one character remains.
            while (_letters.Count > Length)
            {
                var tmp = _letters[_letters.Count - 1];
                _letters.RemoveAt(_letters.Count - 1);
                tmp.transform.parent = null;
                tmp.gameObject.SetActive(false);
                UnityEngine.Object.Destroy(tmp.gameObject);
            }

            while (_letters.Count < Length)
            {
                var tmp = UnityEngine.Object.Instantiate(_letters[0]);
                tmp.transform.SetParent(_letters[0].transform.parent);
                _letters.Add(tmp);
                tmp.transform.localRotation = Quaternion.identity;
                tmp.transform.localScale = Vector3.one;
            }

            for (var i = 0; i < Length; i++)
            {
                if (i < _alphabet.Length)
                    _letters[i].text = _alphabet[i].ToString();
                else
                    _letters[i].text = _specialChars[i - _alphabet.Length];
                // Letter i sits at fraction i/Length around the ring. It starts at half radius and
                // slides out over 2 seconds, and the callback is attached to every letter's tween.
                var angle = (float) i / Length;
                _letters[i].transform.localPosition = GetPosition(_radius * 0.5f, angle);
                _letters[i].transform.DOLocalMove(GetPosition(_radius, angle), 2, true)
                    .OnComplete(callback);
            }
        }

        public void HighLightLetter(int index)
        {
            // With no hovered letter (-1), all letters are light; otherwise only the hovered one
            // is light and the rest are dark.
            var c = index >= 0 ? cDark : cLight;
            for (int i = 0; i < _letters.Count; i++)
                _letters[i].color = i == index ? cLight : c;
        }

        public int GetPointedLetterIndex(float normalizedAngle)
        {
            // Modulo folds the top of the circle back: with 26 letters, a fraction of 0.99 rounds
            // to 26, which maps to 0.
            return Mathf.RoundToInt(Length * normalizedAngle) % Length;
        }

        public string GetPointedLetter(float normalizedAngle)
        {
            var i = GetPointedLetterIndex(normalizedAngle);
            return GetPointedLetter(i);
        }

        public string GetPointedLetter(int index)
        {
            if (index >= _alphabet.Length)
                return _specialChars[index - _alphabet.Length];
            return _alphabet[index].ToString();
        }

        public Vector3 GetPosition(float r, float normalizedAngle)
        {
            // Point on an ellipse starting at the left: fraction 0 gives (-r, 0), and 0.25 gives
            // (0, r / squashFactor).
            return Vector3.Scale(r * new Vector3(-Mathf.Cos(normalizedAngle * Mathf.PI * 2),
                                     Mathf.Sin(normalizedAngle * Mathf.PI * 2), 0),
                new Vector3(1, 1 / _squashFactor, 1));
        }
    }
}
