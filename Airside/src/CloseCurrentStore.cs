/*
 * Hooks the required Button so that a click closes whichever store the vending-machine UI manager
 * has open.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class CloseCurrentStore : MonoBehaviour {

    private Button _buttonInstance;

    public void OnEnable()
    {
        _buttonInstance = GetComponent<Button>();
        _buttonInstance.onClick.AddListener(OnButtonClick);
    }

    private void OnButtonClick()
    {
        VendingMachineUIManager.Instance.CloseCurrentStore();
    }

}
