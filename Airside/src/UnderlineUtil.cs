/*
 * Fills its own Text with underscores once in Start, at 90% of SourceText's length rounded up;
 * e.g. 7 characters give 7.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class UnderlineUtil : MonoBehaviour {

	public Text SourceText;
	
	private Text _underlineText;

	private void Awake () {
		_underlineText = GetComponent<Text>();
	}

	void Start () {
		int stringLength = Mathf.CeilToInt(SourceText.text.Length * 0.9f);
		_underlineText.text = new string('_', stringLength);
	}
}
