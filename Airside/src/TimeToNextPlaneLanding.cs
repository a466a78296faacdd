using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Shows the time to the next landing as hh:mm:ss.
/// </summary>
[RequireComponent (typeof(Text))]
public class TimeToNextPlaneLanding : MonoBehaviour
{
	//---------------------------------------------------------------------
	// Private fields
	//---------------------------------------------------------------------

	private Text _textComponent;
	private bool _isTicking;
	private Coroutine _timerCoroutine;

	//---------------------------------------------------------------------
	// Public fields
	//---------------------------------------------------------------------

	public float TimeToCheckFlow = 15.0f;

	//---------------------------------------------------------------------
	// Unity functions
	//---------------------------------------------------------------------

	void Start ()
	{
		_textComponent = GetComponent<Text> ();
		_timerCoroutine = StartCoroutine (Timer ());
	}

	void OnDestroy ()
	{
		if (_timerCoroutine != null)
		{
			StopCoroutine (_timerCoroutine);
		}
	}

	//---------------------------------------------------------------------
	// Private functions
	//---------------------------------------------------------------------

	private IEnumerator Timer ()
	{
		while (true)
		{
			UpdateText ();
			// The idea is here that we happily loop
			// every second to update the displayed flow
			// time, but if we are waiting for a flow change
			// then there isn't any point in hitting the
			// server so often, so wait a decent amount of time
			// (maybe 15 seconds, maybe more) until we've got 
			// an idea as to when the next flow change occurs.
			// So there are 2 basic regimes:
			//
			// 1) The flow change time (seconds) is greater than 0.
			// 2) The flow change time is 0.
			//
			// For (1) we just wait 1 second (as currently)
			// For (2) we wait possibly 15 seconds or more.
			if (_isTicking)
			{
				yield return new WaitForSeconds (1.0f);
			}
			else
			{
				// While no real countdown exists the text updates only every TimeToCheckFlow
				// seconds.
				yield return new WaitForSeconds (TimeToCheckFlow);
			}
		}
	}

	private void UpdateText ()
	{
		int seconds = 0;
		int minutes = 0;
		int hours = 0;

		// Zero means no real countdown; negative values keep the zeros, so 00:00:00 is shown.
		int TimeSeconds = AirportManager.Instance.TimeToNextLanding;

		if (TimeSeconds == 0)
		{
			if (_isTicking)
			{
				_isTicking = false;
			}
			int fake = AirportManager.Instance.FakeNextLanding;
			// The fake time is rounded down to a whole or half minute: 125 s gives 00:02:00 and
			// 155 s gives 00:02:30.
			seconds = (fake % 60) > 30 ? 30 : 0;
			minutes = fake / 60;
			hours = minutes / 60;
		}
		else if (TimeSeconds > 0)
		{
			_isTicking = true;
			seconds = TimeSeconds % 60;
			minutes = TimeSeconds / 60;
			hours = minutes / 60;
		}

		// Minutes are shown modulo 60: 3725 s gives 01:02:05.
		_textComponent.text = hours.ToString ("00") + ":" + (minutes % 60).ToString ("00") + ":" + seconds.ToString ("00");
	}
}
