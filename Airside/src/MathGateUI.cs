/*
 * Shows an arithmetic gate that must be answered before a parent-facing action runs. ShowUI(true)
 * builds a new three-number sum, stores the callback and keeps Submit disabled until text is
 * typed. Submit parses the answer and compares it with the expected result: on a match it runs the
 * callback and hides the gate, otherwise it builds a new sum and shows feedback. ShowMathGate uses
 * this to open a web page chosen by the reason.
 */
using System;
using TORBENIA.GeneralExtensions;
using TORBENIA.UnityExtensions;
using UnityEngine;
using UnityEngine.UI;

public class MathGateUI : MonoBehaviour
{
    public enum ShowMathGateReason
    {
        PrivacyPolicies = 0,
        TermsOfUse = 1,
        Coppa = 2,
        ParentView = 3,
        Eula = 4
    }

    public GameObject Background;
    public Text MathText;
    public InputField InputText;
    public Button SubmitButton;
    public Text FeedbackText;

    private int _math1;
    private int _math2;
    private int _math3;
    private int _expectedResult;

    private bool _isAdditionFunction1;
    private bool _isAdditionFunction2;

    /// <summary>
    /// Run once on a correct answer; replaced on every ShowUI(true) call, so a call without a
    /// callback clears it.
    /// </summary>
    public Action OnSuccess { get; set; }

    private void Start()
    {
        this.CheckReferenceSet(MathText);
        this.CheckReferenceSet(FeedbackText);
        this.CheckReferenceSet(SubmitButton);
        this.CheckReferenceSet(InputText);

        // The submit listener lives from Start to OnDestroy, while the input listener is attached
        // only while the component is enabled.
        SubmitButton.onClick.AddListener(Submit);
    }

    private void OnEnable()
    {
        InputText.onValueChanged.AddListener (InputTextValueChanged);
    }

    private void OnDisable()
    {
        InputText.onValueChanged.RemoveListener(InputTextValueChanged);
    }

    private void OnDestroy()
    {
        SubmitButton.onClick.RemoveListener(Submit);
    }

    public void ShowMathGate(ShowMathGateReason reason)
    {
        // The switch runs inside the callback, so no page opens until the sum is answered
        // correctly.
        ShowUI(true, () =>
        {
            switch (reason)
            {
                case ShowMathGateReason.PrivacyPolicies:
                    Application.OpenURL("http://www.kids-world.example/privacy-policy/");
                    break;
                
                case ShowMathGateReason.ParentView:
                    Application.OpenURL("https://www.kids-world.example/parent-view/");
                    break;
                
                case ShowMathGateReason.Coppa:
                    Application.OpenURL("http://www.coppa.org/");
                    break;
                
                case ShowMathGateReason.TermsOfUse:
                    Application.OpenURL("http://www.kids-world.example/terms-of-use/");
                    break;
                
                case ShowMathGateReason.Eula:
                    Application.OpenURL("http://www.kids-world.example/eula/");
                    break;

                default:
                    // Reached only for values outside the enum, for example an int cast to
                    // ShowMathGateReason.
                    TORBENIADebug.LogErrorFormat("OptionsUI.ShowMathGate - Unhandled reason to show Math Gate, Reason: {0}", reason);
                    break;
            }
        });
    }

    public void ShowUI(bool toggle, Action callback = null)
    {
        if (toggle)
        {
            SetValues();

            OnSuccess = callback;

            Background.SetActive(true);
            // Submit stays disabled until InputTextValueChanged sees non-empty text.
            SubmitButton.interactable = false;
            FeedbackText.gameObject.SetActive(false);
        }
        else
        {
            Background.SetActive(false);

            // Clearing the input here means the next opening starts empty, with Submit disabled.
            InputText.text = string.Empty;
            FeedbackText.gameObject.SetActive (false);
        }
    }

    #region Private Methods

    public void Submit()
    {
        var result = 0;
        
        // Empty or non-numeric input fails the parse and is treated exactly like a wrong number.
        var successfulParse = int.TryParse(InputText.text, out result);

        if(successfulParse)
            successfulParse = _expectedResult == result;

        if (successfulParse)
        {
            if (OnSuccess != null)
                OnSuccess();
            
            ShowUI(false);
        }
        else
        {
            // A wrong answer gets a new question rather than a retry of the same one.
            SetValues();
            InputText.text = string.Empty;
            FeedbackText.gameObject.SetActive(true);
        }
    }

    private void InputTextValueChanged(string text)
    {
        SubmitButton.interactable = !string.IsNullOrEmpty(text);
    }

    private void SetValues()
    {
		// Each operator is chosen as + or - with roughly equal chance.
		_isAdditionFunction1 = UnityEngine.Random.value > 0.5f;
		_isAdditionFunction2 = UnityEngine.Random.value > 0.5f;

        // Regenerates until the result is non-negative; for example 9 - 6 - 5 = -2 would be thrown
        // away.
        do
        {
            _expectedResult = 0;

            // The first operand comes from the addition branch, so it is 1 to 9, because the
            // integer Random.Range excludes its maximum.
            _math1 = GetValue(true, 0);
            _math2 = GetValue(_isAdditionFunction1, _math1);
            _math3 = GetValue(_isAdditionFunction2, _math2);
            // Evaluated left to right as (math1 op1 math2) op2 math3, matching the text built
            // below.
            _expectedResult = CalculateResult(_isAdditionFunction2, CalculateResult(_isAdditionFunction1, _math1, _math2), _math3);

            TORBENIADebug.LogFormat("[Math:c] Expected Result : {0}", _expectedResult);
        } while (_expectedResult < 0);
        
        MathText.text = string.Format("{0} = ",
            PrettyPrint(_isAdditionFunction2, PrettyPrint(_isAdditionFunction1, _math1.Localise(), _math2.Localise()), _math3.Localise()));
    }

    private string PrettyPrint(bool isAddition, string value1, string value2)
    {
        if (isAddition)
        {
            return string.Format("{0} + {1}", value1, value2);
        }
        else
        {
            return string.Format("{0} - {1}", value1, value2);
        }
    }

    private int GetValue(bool isAddition, int previousNumber)
    {
        int number;

        if (isAddition)
        {
            // Integer range 1 to 9.
            number = UnityEngine.Random.Range(1, 10);
        }
        else
        {
            var lowerValue = previousNumber - 10;
            lowerValue = lowerValue > 1 ? lowerValue : 1;
            // A subtracted number lies in [max(previous - 10, 1), previous); for previous 7 that
            // is Range(1, 7), giving 1 to 6. It is bounded by the previous operand only, not by
            // the running total, so the result can go negative.
            number = UnityEngine.Random.Range(lowerValue, previousNumber);
        }
   
        
        return number;
    }

    private int CalculateResult(bool isAddition, int num1, int num2)
    {
        if (isAddition)
        {
            return num1 + num2;
        }
        else
        {
            return num1 - num2;
        }
    }

    #endregion
}
