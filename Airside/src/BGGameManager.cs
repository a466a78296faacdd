/*
 * Runs one timed round of the baggage game. Update does nothing until the loading screen hides.
 * Once wave data is loaded, it picks a direction, starts the wave coroutine and counts MaxGameTime
 * down. Catches add points through IncrementGamePoints, and drops reset the bonus and cost time
 * through DroppedBaggage. The round ends after time runs out and the luggage manager reports the
 * wave finished: the score is saved and the end screen is shown. QuitGame pays out the points and
 * leaves the scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using TORBENIA.UnityExtensions;

public class BGGameManager : TORBENIASingleton<BGGameManager> {
	public event System.Action OnGameStarting;
	public event System.Action<int> OnWaveStart;
	public event System.Action<int> OnPointsChange;
	public event System.Action<BGGameMode> OnGameModeChange;

	public float MaxGameTime = 150;
	public SceneConstants.Scene ExitScene = SceneConstants.Scene.Airfield;
	//Gold, force, timeBetween bonus levels
	public int[] BonusGoldPerLevel = new int[9];
	public float[] BonusForcePerLevel = new float[9];
	public float[] TimeBetweenBonusLevels = new float[9];
	public float[] MinusWaveTimePerBonusLevel = new float[9];
	/// <summary>
	/// This is the displayed counter; UpdatePoints moves it toward _gamePoints by CoinsUpdateValue
	/// per frame.
	/// </summary>
	public float CurrentGamePoints {get; set;}
	public bool IsGameOver {
		get {return _gameOver;}
	}
	[HideInInspector]
	public BGLifty Lifty;
	[HideInInspector]
	public BGShifty Shifty;
	[HideInInspector]
	public BGSwifty Swifty;

	public Vector2 MapBorders;
	public float TimeUpdateValue;
	public float CoinsUpdateValue;
	public float TimeForGameToStart;

	/// <summary>
	/// These are score thresholds read by GetStartingWave; the index of a threshold is a wave
	/// index.
	/// </summary>
	public int[] StartingWavePerCoins;

	public int GamePoints {
		get {return _gamePoints;}
	}
	public float BonusForce {
		get {return BonusForcePerLevel[_bonusIndex];}
	}
	public int TotalAPEarnt {
		get {
			return GetTotalAPEarnt();
		}
	}

	private bool _gameOver;
	private int _gamePoints;
	private int _bonusIndex;

	private float _bonusTime;
	private bool _startedGame;

	private float _currentTime;

	private bool _showEndGame;

	private BGGameMode _currentGameMode;
	private PassengersController _passengersController;

	private int BonusGold {
		get {return BonusGoldPerLevel[_bonusIndex];}
	}
	private bool _inited = false;

	void Awake(){
		_showEndGame = false;

		if(Lifty == null) {
			Lifty = FindObjectOfType<BGLifty>();
		}
		
		if(Swifty == null) {
			Swifty = FindObjectOfType<BGSwifty>();
		}

		if(Shifty == null) {
			Shifty = FindObjectOfType<BGShifty>();
		}

		this.CheckReferenceSet(Lifty);
		this.CheckReferenceSet(Swifty);
		this.CheckReferenceSet(Shifty);

		_passengersController = FindObjectOfType<PassengersController>();
	}

	void Start(){		
		UIManager.Instance.LoadingScreenUIInstance.OnLoadingScreenStateChange += OnLoadingScreenStateChange;
		UIManager.Instance.HideUI();
	}

	void OnDestroy() {
		UIManager.Instance.LoadingScreenUIInstance.OnLoadingScreenStateChange -= OnLoadingScreenStateChange;
	}

	void Update(){
		// Once the end screen is shown, every later frame returns here, so EndGame runs once.
		if(_showEndGame) {
			return;
		}

		if(!_inited) {
			return;
		}
		
		UpdatePoints();

		if(Input.GetKeyDown(KeyCode.Space)) {
			IncrementBonus();
		}

		// _startedGame is set before StartGame so the game starts only once.
		if(!_gameOver && 
		   TORBENIASingleton<BGWaveManager>.Instance.IsDataLoaded && !_startedGame) {
			_startedGame = true;
			StartGame();
		}
	
		UpdateGameTime();

		// Game over waits for the current wave to finish, so bags still in the air land before the
		// score is saved.
		if(_gameOver && TORBENIASingleton<BGLuggageManager>.Instance.IsWaveFinished()) {
			_showEndGame = true;
			EndGame();
		}
	}
	
	public void Restart() {
		_startedGame = false;
		ShardManager.Instance.SwitchRoom(ShardManager.Instance.DestinationScene);
	}
	
	public void QuitGame() {
		PlayerDataManager.Instance.GrantCoinsAndAPs(GamePoints, TotalAPEarnt);
		CommManager.Instance.SendShardPublicMessage(new BaggageGameMessage());
		LiftyShiftySwityCars.Instance.IncrementBaggageGameProgress();
		ShardManager.Instance.SwitchRoom(ExitScene);
	}

	/// <summary>
	/// additive adds to the current level and otherwise replaces it. Nothing is clamped here, so
	/// callers keep the result inside the bonus arrays.
	/// </summary>
	public int SetBonusIndex(int bonus, bool additive = false) {
		_bonusIndex = additive ? _bonusIndex + bonus : bonus;
		return _bonusIndex;
	}

	public void IncrementGamePoints(int points) {
		_gamePoints += points;
		TORBENIASingleton<BGUIManager>.Instance.CreatePointsUI(points);
		DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(SoundNames.AA_Coin_Get_Mario_Style.ToString(),transform) ;

		if(OnPointsChange != null){
			OnPointsChange(_gamePoints);
		}
	}

	/// <summary>
	/// A drop resets the bonus level and its timer and takes time off the clock. MaxGameTime 2 with
	/// timeLost 3 gives -1, and UpdateGameTime then sets game over.
	/// </summary>
	public void DroppedBaggage(float timeLost) {
		SetBonusIndex(0);
		_bonusTime = 0;

		if(MaxGameTime > 0) {
			TORBENIASingleton<BGUIManager>.Instance.CreateTimeUI(timeLost);
			MaxGameTime -= timeLost;
		}
	}

	public bool IsCurrentState(BGGameMode mode) {
		if(_currentGameMode == mode)
			return true;

		return false;
	}

	int GetTotalAPEarnt() {
		// The cast truncates toward zero.
		return (int)(GamePoints * BGConstants.POINT_TO_AP_MULTIPLIER);
	}

	private void UpdatePoints() {
		// The counter moves up in fixed steps and can pass the real total: from 0 toward 5 with
		// step 2 it shows 2, 4, 6.
		if(CurrentGamePoints < _gamePoints) {
			CurrentGamePoints += CoinsUpdateValue;

			if(!_gameOver) {
				TORBENIASingleton<BGUIManager>.Instance.SetCoinsText();
			}
		}
	}

	/// <summary>
	/// Waits TimeForGameToStart, then walks the waves from the starting one. For each wave it waits
	/// for the previous wave to finish and raises OnWaveStart. After game over the loop keeps its
	/// delays but raises nothing.
	/// </summary>
	IEnumerator StartGame(BGGameMode gameMode){
		yield return new WaitForSeconds(TimeForGameToStart);

		int startingWave = GetStartingWave();
		
		for(int i = startingWave; i < TORBENIASingleton<BGWaveManager>.Instance.Waves.Count; i++) {
			
			if(!_gameOver)
			{
				while(!TORBENIASingleton<BGLuggageManager>.Instance.IsWaveFinished()){
					yield return new WaitForEndOfFrame();
				}

				if(!_gameOver && OnWaveStart != null) {
					OnWaveStart(i);
				}

			}
			// Higher bonus levels shorten the gap before the next wave by
			// MinusWaveTimePerBonusLevel.
			yield return new WaitForSeconds(TORBENIASingleton<BGWaveManager>.Instance.Waves[i].TimeToStart - MinusWaveTimePerBonusLevel[_bonusIndex]);
		}
	}
	
	private int GetStartingWave() {
		int baseIndex = 0;

		// Averages the last three saved scores, or all of them when three or fewer exist, and then
		// picks the last threshold at or below that average. Example thresholds 0, 50, 120 with
		// average 80 give wave 1. An average above every threshold gives the last wave.
		if(PlayerPrefs.HasKey("BGScores")) {
			int average = 0;
			string scores = PlayerPrefs.GetString("BGScores");
			string[] splitted = scores.Split(',');

			// In this branch int.Parse throws on a bad entry. The other branch skips bad entries
			// with TryParse but still divides by the full count.
			if(splitted.Length > 3) {
				int total = 0;

				for(int i = splitted.Length - 3; i < splitted.Length; i++) {
					total += int.Parse(splitted[i]);
				}

				average = total / 3;
			} else {
				int total = 0;
				
				for(int i = 0; i < splitted.Length; i++) {
					int result;

					if(int.TryParse(splitted[i], out result)) {
						total += result;
					}
				}

				// Split always returns at least one entry, so the divisor is never zero.
				average = total / splitted.Length;
			}

			for(int i = 0; i < StartingWavePerCoins.Length; i++) {
				if(StartingWavePerCoins[i] > average) {
					return i > 0 ? i - 1 : 0;
				}
				baseIndex = i;
			}
		}

		return baseIndex;
	}

	/// <summary>
	/// _bonusTime is only cleared by DroppedBaggage, so the entries of TimeBetweenBonusLevels act
	/// as thresholds counted from the last drop. With 5 and 12, level 1 comes 5 s after a drop and
	/// level 2 at 12 s.
	/// </summary>
	private void BonusLevel() {
		_bonusTime += Time.deltaTime;

		int bonusLength = TimeBetweenBonusLevels.Length;

		// The second check stops automatic raises at the last level.
		if(TimeBetweenBonusLevels[_bonusIndex] < _bonusTime && _bonusIndex < bonusLength - 1) {
			IncrementBonus();
		}

		TORBENIASingleton<BGUIManager>.Instance.SetBonusText(_bonusIndex.ToString());
	}
	
	private void IncrementBonus() {
		_bonusIndex ++;
		
		// Clamping keeps repeated Space presses from indexing past the arrays, and a press at the
		// cap pays no more bonus gold.
		if(_bonusIndex >= BonusForcePerLevel.Length) {
			_bonusIndex = BonusForcePerLevel.Length - 1;
			return;
		}

		IncrementGamePoints(BonusGold);

		// Levels 1 to 3 honk one vehicle each, and 4, 6 and 7 honk all three. Levels 0, 5 and
		// anything above 7 are silent.
		switch(_bonusIndex) {
		case 0:
			break;
		case 1:
			Swifty.SoundInstance.PlayHonk(0);
			break;
		case 2:
			Lifty.SoundInstance.PlayHonk(0);
			break;
		case 3:
			Shifty.SoundInstance.PlayHonk(0);
			break;
		case 4:
			Swifty.SoundInstance.PlayHonk(0);
			Lifty.SoundInstance.PlayHonk(0.3f);
			Shifty.SoundInstance.PlayHonk(0.6f);
			break;
		case 5:
			break;
		case 6:
			Swifty.SoundInstance.PlayHonk(0);
			Lifty.SoundInstance.PlayHonk(0.3f);
			Shifty.SoundInstance.PlayHonk(0.6f);
			break;
		case 7:
			Swifty.SoundInstance.PlayHonk(0);
			Lifty.SoundInstance.PlayHonk(0.3f);
			Shifty.SoundInstance.PlayHonk(0.6f);
			break;
		}
	}
	
	/// <summary>
	/// MaxGameTime is the real clock, and _currentTime is the shown value. After a drop,
	/// _currentTime steps down by TimeUpdateValue each frame until it meets MaxGameTime. For
	/// example, 60 falling to 55 steps down and then clamps at 55.
	/// </summary>
	private void UpdateGameTime() {
		if(_startedGame) {
			if(_currentTime > MaxGameTime) {
				_currentTime -= TimeUpdateValue;
				
				if(_currentTime < MaxGameTime) {
					_currentTime = MaxGameTime;
				}
			}

			if(MaxGameTime > 0) {
				MaxGameTime -= Time.deltaTime;

				if(MaxGameTime < 0) {
					MaxGameTime = 0;
				}
			} else {
				// Game over is set one frame after the clock reaches zero, because that frame only
				// clamps MaxGameTime to 0.
				_gameOver = true;
			}
			
			if(!_gameOver) {
				BonusLevel();
			}
		}

		// This runs even before the game starts, so the timer text shows from the first
		// initialised frame.
		TORBENIASingleton<BGUIManager>.Instance.SetTimeText(_currentTime, MaxGameTime);
	}

	private void SaveScore() {
		string score = string.Empty;

		if(PlayerPrefs.HasKey("BGScores")) {
			score = PlayerPrefs.GetString("BGScores");
		}

		// Scores are appended as comma-separated values.
		string final = string.IsNullOrEmpty(score) ? GamePoints.ToString() : string.Format("{0},{1}", score, GamePoints);

		PlayerPrefs.SetString("BGScores", final);
	}

	private void UpdateGameMode(BGGameMode newMode) {
		_currentGameMode = newMode;
		
		if(OnGameModeChange != null) {
			OnGameModeChange(_currentGameMode );
		}
	}

	private void StartGame(){
		// A missing key reads as 0, so the default is left-to-right embarking.
		if(PlayerPrefs.GetInt("BGMinigameUnloading") == 0) {
			TORBENIADebug.Log(AirportManager.Instance.CurrentActivePlane.CurrentPlaneState + " L->R");
			_passengersController.StartBGEmbarking();
			// The mode is set before any bag spawns, because BGLuggageMovement reads it in
			// OnEnable to mirror its forces.
			UpdateGameMode(BGGameMode.LeftToRight);
		} else {
			TORBENIADebug.Log(AirportManager.Instance.CurrentActivePlane.CurrentPlaneState + " R->L");
			_passengersController.StartBGDisembarking();
			UpdateGameMode(BGGameMode.RightToLeft);
		}

		// _currentTime starts equal to the clock so listeners of OnGameStarting see the full time.
		_currentTime = MaxGameTime;

		if(OnGameStarting != null) {
			OnGameStarting();
		}

		StartCoroutine(StartGame(_currentGameMode));
	}

	private void EndGame() {
		Swifty.SoundInstance.PlayHonk(0);
		Lifty.SoundInstance.PlayHonk(0.3f);
		Shifty.SoundInstance.PlayHonk(0.6f);

		SaveScore();
		TORBENIASingleton<BGUIManager>.Instance.ShowEndOfGame();
		DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(SoundNames.AA_BaggageGame_PointsScreen_STEREO.ToString(), transform);
		AnalyticsManager.Instance.SendCustomEvent(AnalyticsConstants.FinishedBgGame, new Dictionary<string, object>{ { AnalyticsConstants.BGGamePoints, GamePoints } });
	}

	private void OnLoadingScreenStateChange(bool showingLoadingScreen) {
		// Only the hide transition sets _inited; it is never cleared afterwards.
		if(!showingLoadingScreen) {
			_inited = true;
			TORBENIADebug.Log("Room is Active");
		}
	}
}
