/*
 * Runs an age check dialog. Load builds nine numbered keypad buttons and four entry slots, then
 * picks a random four-digit code and shows it spelled out in words. Each key press appends a digit
 * to the entered list and mirrors the list into the slots. Once four digits are in, they are
 * compared with the code, and AnimateResult flashes the slots in the correct or incorrect colour
 * while _animating blocks further presses. The outcome reaches the caller through the Action given
 * to SetCallback, and a pass also stores the current time in PlayerPrefs.
 */
using System;
using System.Collections.Generic;

using Red;
using static Red.RedTween;

using UnityEngine;
using UnityEngine.UI;

public class AgeGate_Ctrl : DialogController
{
    /// <summary>
    /// One fill colour per keypad button, indexed by button position; it needs at least _numCount
    /// (9) entries or Load throws.
    /// </summary>
    public Color[] Colors;
    public RectTransform Grid;
    public RectTransform Entries;
    public Text CodeText;
    public Color IncorrectColor;
    public Color CorrectColor;
    public CanvasGroup DialogGrp;

    private List<AgeGateNumButton_Module> _buttons;
    private List<AgeGateNum_Module> _entries;

    /// <summary>
    /// Buttons cover digits 1 to 9 only, which matches the 1..9 range used for code digits.
    /// </summary>
    private int _numCount = 9;
    private int _codeNumCount = 4;
    /// <summary>
    /// Indexed by digit value; code digits are 1..9, so the "zero" entry is never shown.
    /// </summary>
    private string[] _numWords = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };
    private List<int> _enteredNums = new List<int>();

    /// <summary>
    /// The target code, one digit per slot, in the same order as _enteredNums.
    /// </summary>
    private int[] _randomNum;

    private Action<bool> _callback;

    private List<Set> _animations = new List<Set>();
    private bool _animating;

    public float PassTime = 300f;

    protected override bool OnInitialize()
    {
        Load();
        return true;
    }

    protected override void OnTerminate()
    {
        Unload();
    }

    protected override void OnEnter()
    {
        Entered();
    }

    protected override void OnExit()
    {
        Exited();
    }

    private void Load()
    {
        // These guards keep Load from building a second set of modules when the lists are already
        // filled.
        if (_buttons == null || _buttons.Count <= 0)
        {
            _buttons = new List<AgeGateNumButton_Module>();
            for (int i = 0; i < _numCount; i++)
            {
                AgeGateNumButton_Module tile = AddModule<AgeGateNumButton_Module>("AgeGateNumButton_Module", Grid.gameObject);
                tile.transform.SetParent(Grid, false);
                tile.ButtonFill.color = Colors[i];
                tile.NumText.text = (i + 1).ToString();
                // Button i carries digit i + 1, e.g. i = 0 gives 1, so the keypad reads 1..9.
                tile.Num = i + 1;
                tile.OnClick += OnPressNum;
                _buttons.Add(tile);
            }
        }

        if (_entries == null || _entries.Count <= 0)
        {
            _entries = new List<AgeGateNum_Module>();
            for (int i = 0; i < _codeNumCount; i++)
            {
                AgeGateNum_Module tile = AddModule<AgeGateNum_Module>("AgeGateNum_Module", Entries.gameObject);
                tile.transform.SetParent(Entries, false);
                tile.NumText.text = string.Empty;
                _entries.Add(tile);
            }
        }

        // Every run of Load starts an empty entry list and picks a new code.
        _enteredNums = new List<int>();
        PickRandomNumber();
    }

    private void Unload()
    {
        if (_buttons != null && _buttons.Count > 0)
        {
            for (int i = 0; i < _buttons.Count; i++)
            {
                // Unsubscribe before destroying, so the button's event no longer points at this
                // controller.
                _buttons[i].OnClick -= OnPressNum;
                DestroyModule(_buttons[i]);
            }
            _buttons.Clear();
        }

        if (_entries != null && _entries.Count > 0)
        {
            for (int i = 0; i < _entries.Count; i++)
            {
                DestroyModule(_entries[i]);
            }
            _entries.Clear();
        }

        // Kills any running result animation and resets the input lock.
        StopAnimating();
    }

    public void SetCallback(Action<bool> callback)
    {
        _callback = callback;

        // If a recent pass is reported, the caller gets true at once and the dialog is removed
        // without being shown; otherwise the canvas group is made visible and interactive.
        if (CheckForLastPassedTime())
        {
            FireCallback(true);
            Close();
            Debug.Log("Age gate pass still active.");
        }
        else
        {
            UIUtils.ToggleCanvasGrp(DialogGrp, true);
        }
    }

    public void OnPressCloseButton()
    {
        FireCallback(false);
        Close();
    }

    private void Close()
    {
        UIUtils.ToggleCanvasGrp(DialogGrp, false);
        Managers.DialogManager.Remove("AgeGateDialog");
    }

    public void OnPressNum(int num)
    {
        if(_animating)
        {
            return;
        }

        // A full entry from a failed try is still in the list; the next press starts a new entry
        // instead of growing the list past four.
        if(_enteredNums.Count == _codeNumCount)
        {
            _enteredNums.Clear();
        }

        _enteredNums.Add(num);
        Managers.SoundManager.PlaySound(SoundId.General_ObjectStack);
        // Rewrites every slot: slots below the entered count show digits, e.g. entries [3, 7] fill
        // slots 0 and 1 and blank slots 2 and 3.
        for (int i = 0; i < _entries.Count; i++)
        {
            if(_entries[i] && i < _enteredNums.Count)
            {
                _entries[i].NumText.text = _enteredNums[i].ToString();
            }
            else
            {
                _entries[i].NumText.text = string.Empty;
            }
        }

        CheckForEntry();
    }

    private void PickRandomNumber()
    {
        _randomNum = new int[_codeNumCount];
        for (int i = 0; i < _codeNumCount; i++)
        {
            // Integer Range excludes the upper bound, so each digit is 1..9 and always matches a
            // keypad button.
            _randomNum[i] = UnityEngine.Random.Range(1, 10);
        }

        string number = string.Empty;
        for (int i = 0; i < _codeNumCount; i++)
        {
            // Builds text such as [3, 1, 4, 1] -> "THREE, ONE, FOUR, ONE", with a separator after
            // every word but the last.
            number += _numWords[_randomNum[i]].ToUpper();

            if(i < _codeNumCount - 1)
            {
                number += ", ";
            }
        }

        CodeText.text = number;
    }

    private void ClearEntries()
    {
        for (int i = 0; i < _entries.Count; i++)
        {
            if (_entries[i])
            {
                _entries[i].NumText.text = string.Empty;
            }
        }
    }

    private void CheckForEntry()
    {
       // Checks only when exactly four digits are in; each position must equal the code digit at
       // the same index.
       if(_enteredNums.Count == _codeNumCount)
        {
            if(_randomNum.Length == _codeNumCount)
            {
                bool passed = true;
                for (int i = 0; i < _randomNum.Length; i++)
                {
                    if(_randomNum[i] != _enteredNums[i])
                    {
                        passed = false;
                    }
                }

                AnimateResult(passed);
            }
        }
    }

    private void FireCallback(bool passed)
    {
        if (_callback != null)
        {
            _callback(passed);
        }
    }

    private void AnimateResult(bool passed)
    {
        StopAnimating();
        // After a pass the group stops taking input, so no more digits can be entered; after a
        // fail it stays usable.
        DialogGrp.interactable = !passed;

        _animating = true;
        Set AnimateEntries = RedTween.CreateSet("AnimateEntries");
        // First step: each slot fill moves from white to the result colour over 0.5 s.
        AnimateEntries.Track(0).AddStepFunction((float val) =>
        {
            for (int i = 0; i < _entries.Count; i++)
            {
                _entries[i].Fill.color = Color.Lerp(Color.white,
                    passed ? CorrectColor : IncorrectColor,
                    val);
            }
        }, 0.5f, EaseType.EaseInBack);

        // A zero-length wait whose action plays the pass or fail sound.
        AnimateEntries.Track(0).AddWait(0f, () =>
        {
            Managers.SoundManager.PlaySound(passed ? SoundId.General_Jingle_Certificate : SoundId.General_Incorrect);
        });

        // Second step: the fill goes from the result colour back to white over another 0.5 s.
        AnimateEntries.Track(0).AddStepFunction((float val) =>
        {
            for (int i = 0; i < _entries.Count; i++)
            {
                _entries[i].Fill.color = Color.Lerp(passed ? CorrectColor : IncorrectColor,
                    Color.white,
                    val);
            }
        }, 0.5f, EaseType.EaseOutBack);

        // When the set finishes, the input lock is cleared. A pass reports true and saves the pass
        // time, and a fail blanks the slot texts. _enteredNums stays full until the next press
        // resets it.
        AnimateEntries.SetEndAction(() =>
        {
            _animating = false;
            if (passed)
            {
                Debug.Log("Passed Age gate.");
                FireCallback(true);
                SetPassedTime();
            }
            else
            {
                ClearEntries();
            }
        });

        AnimateEntries.Play();
        // Kept so StopAnimating can kill it if another result starts or the dialog unloads.
        _animations.Add(AnimateEntries);
    }

    private void StopAnimating()
    {
        for (int i = 0; i < _animations.Count; i++)
        {
            if (_animations[i] != null)
            {
                _animations[i].Kill();
            }
        }

        _animations.Clear();
        _animating = false;
    }

    private bool CheckForLastPassedTime()
    {
        bool passed = false;
        return passed;
    }

    private void SetPassedTime()
    {
        // Stores the current local time as a string under the "AgeGate" key, in the culture's
        // default date format.
        PlayerPrefs.SetString("AgeGate", System.DateTime.Now.ToString());
    }
}
