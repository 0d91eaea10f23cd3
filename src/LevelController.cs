/*
 * Builds and extends a vertical stack of floors and hazards for one play session, taking objects
 * from its own object pool. SetMapTheme must run first: it fills the prefab paths and creates
 * pooled objects ahead of use. CreateLevel then lays out the first floors, and CreateNextFloor is
 * called for each further floor. Each floor's type comes from a weighted dice loaded by
 * SetDifficulty, which moves to the next difficulty group once the floor count passes the group's
 * threshold. In Origin mode generation stops at GameData.Level.FloorsToClear, where a final floor
 * with a balloon is placed.
 */
using System;
using UnityEngine;
using CalmeRel;


public class LevelController
{
	/// <summary>
	/// Each entry is weighted by its ShowRatio, and SetDifficulty refills the dice whenever the
	/// difficulty group changes.
	/// </summary>
	Dice<LevelObjectInfo> _levelObjectDice = new Dice<LevelObjectInfo>();

	private eGameMode _gameMode;

	private Player _player;
	private LevelData _levelData;
	
	private GameObject _levelRootObject;
	private CalmeRel.ObjectPool _objectPool;

	// level_data 테이블
	private int _difficultyIndex;
	/// <summary>
	/// CreateNextFloor moves to the next difficulty group once the floor count passes this number,
	/// which comes from the group's UserAverageLevel.
	/// </summary>
	private int _floorToNextDifficulty;
	
	// 객체의 수    (보안)
	private SecretInt _numberOnThisFloor = new SecretInt(1);

	// 객체의 높이.
	private float _heightOfNextFloor;
	/// <summary>
	/// Added to _heightOfNextFloor after each floor is placed.
	/// </summary>
	private float _intervalHeightBetweenFloors;

	// 다음 바닥이 움직이는 바닥으로 선택되지 않도록 하기 위함.
	private bool _notAllowedOnewayBlock;

	// ********************************************************************
	// 프리팹의 경로
	// ********************************************************************
	// map 테이블
	private string _floorPrefabPath				= "";
	/// <summary>
	/// These stay empty until SetMapTheme reads them from the Map table, and CreateLevel and
	/// CreateNextFloor need them filled first.
	/// </summary>
	private string _smallFloorPrefabPath		= "";
	private string _doubleSmallFloorPrefabPath	= "";
	private string _stonePrefabPath				= "";		// 돌덩이
	private string _sideAttackerPrefabPath		= "";

	// 고정 정보 (level 객체 - 독가스)
	private string _poisonGasPrefabPath			= "Prefabs/LevelObjects/PoisonGasObject";

	// 고정 정보 (level 객체 - 횡공바닥)
	private string _sideAttackerSignalPrefabPath = "Prefabs/LevelObjects/SideAttackerSignal";

	// 고정 정보 (level 객체 - 독몹)
	private string _toxicMonPrefabPath = "Prefabs/LevelObjects/ToxicMonObject";

	// 고정 정보 (코인)
	private string _coinPrefabPath      = "Prefabs/Item/Coin";
	private string _coinPocketPrefabPath = "Prefabs/Item/CoinPocketObject";
	private string _coinTrailPrefabPath		= "Prefabs/UI/CoinTrail";
	private string _acquiredCoinPopupPrefabPath = "Prefabs/UI/GetCoinInGamePopup";

	// 고정 정보 (Cowboy 스킬)
	private string _cowboyShotPrefabPath		= "Prefabs/CowboyShot";
	// --------------------------------------------------------------------

	private Vector3 _newLevelObjectPosition = Vector3.zero;

	/// <summary>
	/// When set before CreateLevel, 1F is followed by plain tutorial floors instead of rolled ones.
	/// </summary>
	public bool IncludeTutorial { get; set; }


	// -------------------------------------
	// methods.
	// -------------------------------------
	public LevelController(Player player, GameObject rootObject, LevelData levelData, eGameMode mode)
	{
		_player = player;
		_levelRootObject = rootObject;
		_levelData = levelData;
		_gameMode = mode;
		// The pool starts empty; no objects are loaded until SetMapTheme runs.
		_objectPool = new CalmeRel.ObjectPool("ObjectPool");
	}

	public void SetMapTheme(eMapTheme theme, Camera targetCamera)
	{
		// Turns the theme into its record ID. An unregistered theme is logged and leaves the
		// current prefab paths as they are.
		CalmeRel.GameInfoRecord record = GameData.MapThemeInfo(theme);
		if (record == null) {
			Debug.LogError("[LevelController]Unregistered Map Theme - " + theme);
			return;
		}

		SetMapTheme(record.ID, targetCamera);
	}

	public void SetPlayer(Player newPlayer)
	{
		// ShowAcquiredCoinPopup and ShootCowboyShot use the new player from the next call on.
		_player = newPlayer;
	}

	public void CreateLevel(float positionYOfFloor1F, float floorInterval, int difficultyIndex)
	{
		// Loads the dice for the starting difficulty before any floor is rolled.
		SetDifficulty(difficultyIndex);

		_heightOfNextFloor = positionYOfFloor1F;
		_intervalHeightBetweenFloors = floorInterval;

		// 1F를 먼저 만든다.
		GameObject newObject = _objectPool.Get(_floorPrefabPath);
		// 1F is always a plain floor at x 0, placed without a dice roll.
		_newLevelObjectPosition.y = _heightOfNextFloor;
		newObject.transform.position = _newLevelObjectPosition;

		// 10개의 객체를 만들어둔다.
		int countOfFloors = 10;
		if (IncludeTutorial)
		{
			countOfFloors = 7;		// 튜토리얼 층은 3개 있으니 10 - 3 -> 7.
			CreateTutorialFloors();
		}

		// The tutorial floors leave _heightOfNextFloor on the top tutorial floor, so this step
		// moves it one interval up in both cases. Example with 1F at y 0 and an interval of 2:
		// without the tutorial the next floor goes to 2; with it, the tutorial floors sit at 2 and
		// 4 and the next floor goes to 6.
		_heightOfNextFloor += _intervalHeightBetweenFloors;
		// Starts at 1 because 1F already exists, giving 9 rolled floors without the tutorial and 6
		// with it.
		for(int n = 1; n < countOfFloors; ++n)
		{
			CreateNextFloor();
		}
	}
	
	// differenceIndex가 변경된 경우 함수를 호출하록 해야함.
	public void SetDifficulty(int difficultyIndex)
	{
		// An out-of-range index is ignored, so once the last group is reached the dice and
		// threshold stay as they are and every later floor keeps rolling from that group.
		if (_levelData.LevelGroupList.IsSafeIndex(difficultyIndex) == false) { return; }

		LevelObjectGroup levelObjectGroup = _levelData.GetLevelObjectGroup(difficultyIndex);
		if (levelObjectGroup == null) {
			Debug.LogError("[LevelController]not found level object group by difficulty index - " + difficultyIndex); 
			return;
		}
		// Clears the previous group's entries, so the weights cover only this group.
		_levelObjectDice.Reset();
		foreach (LevelObjectInfo levelObject in levelObjectGroup.LevelObjectList)
		{
			_levelObjectDice.AddEvent(levelObject, levelObject.ShowRatio);
		}
		
		_difficultyIndex = difficultyIndex;
		// Example: with a threshold of 20, building floor 21 switches to the next group.
		_floorToNextDifficulty = levelObjectGroup.UserAverageLevel;
	}

	public void KeepObjectToPool(GameObject targetObject)
	{
		// Hands a level object back to the pool so later Get calls can reuse it.
		_objectPool.Keep(targetObject, true);
	}

	public void ShowAcquiredCoinPopup(Vector3 position, int coinCount)
	{
		// GetCoinInGamePopup
		GameObject gameObject = _objectPool.Get(_acquiredCoinPopupPrefabPath);
		// The popup follows the player's position, raised by 0.2.
		Vector3 imagePos = _player.transform.position;
		imagePos.y += 0.2f;
		AcquiredCoinPopup.Create(gameObject, imagePos, coinCount);

		Vector3 coinPosition = Vector3.zero;
		for (int n = 0; n < coinCount; ++n)
		{
			// Trails are spaced 0.1 s apart. With 3 coins they start at 0, 0.1 and 0.2 s, each at
			// the player's position at that moment, raised by 0.75.
			DelegationWorker.CreateReservedJob(0.1f * n, () =>
			{
				coinPosition = _player.transform.position;
				coinPosition.y += 0.75f;
				CoinTrail.Create(_objectPool.Get(_coinTrailPrefabPath), coinPosition);
			});
		}
	}

	public void ShootCowboyShot(GameObject targetObject, float shootVelocity, float flyAwayPower)
	{
		// Starts 0.5 above the player. SetMapTheme creates this prefab ahead of use only when the
		// player is the Cowboy character.
		CowboyShot shot = _objectPool.Get<CowboyShot>(_cowboyShotPrefabPath);
		shot.transform.position = _player.transform.position;
		shot.gameObject.SetPositionY(_player.transform.position.y + 0.5f);
		shot.Shoot(targetObject, shootVelocity, flyAwayPower);
	}

	/// <summary>
	/// Adds one floor at _heightOfNextFloor and, depending on the rolled type, a hazard, a coin or
	/// a coin pocket, then raises _heightOfNextFloor by one interval. In Origin mode the count is
	/// checked before the increment. With FloorsToClear at 100, the call that raises the count from
	/// 99 to 100 places the final floor and returns, and every later call returns at once.
	/// </summary>
	public void CreateNextFloor()
	{
		// 생성해야할 바닥이 100층을 지나게 되면, 100층만 생성하고 구름을 하나 생성한다.
		if (_gameMode == eGameMode.Origin && GameData.Level.FloorsToClear <= _numberOnThisFloor.Value) { return; }

		// Incremented before building, so the count below is the number of the floor being made.
		_numberOnThisFloor++;
		// Checked after the increment, so the floor that passes the threshold is already rolled
		// from the next group.
		if (_floorToNextDifficulty < _numberOnThisFloor) {
			SetDifficulty(_difficultyIndex + 1);
		}
		
		GameObject newObject = null;
		_newLevelObjectPosition = Vector3.zero;

		// 매달린 바닥(움직이는 바닥이 Oneway)이 생성이 되었을 때,
		// 다음 바닥은 움직이는 Oneway 바닥이 생성되면 안된다.
		// 알고리즘상 무조건 떨어지기 때문임.
		bool createMovableFloor = false;

		LevelObjectInfo resultOfDice = null;

		// 구름까지만 생성되면 된다. 만들기 이전에 111F에 도달 했는지 판단
		if (_gameMode == eGameMode.Origin && GameData.Level.FloorsToClear == _numberOnThisFloor.Value)
		{
			// Does not advance _heightOfNextFloor, since no floors follow this one.
			Create100FClearFloor();
			return;
		}

		// A oneway moving floor rolled right after another oneway floor is rolled again until a
		// different type comes up.
		do
		{
			resultOfDice = _levelObjectDice.ThrowDice();
		} while (_notAllowedOnewayBlock && resultOfDice.Type == eLevelObjectType.MovingFloor_Oneway);

		// The restriction covers only the one floor after a oneway floor.
		if (_notAllowedOnewayBlock) { _notAllowedOnewayBlock = false; }

		switch (resultOfDice.Type)
		{
			// Full-width floor types. Only these may later get a coin pocket, and the hazard types
			// among them get their extra object in the second switch.
			case eLevelObjectType.Floor:
			case eLevelObjectType.Stone:
			case eLevelObjectType.SideAttacker:
			case eLevelObjectType.PoisonGas:
			case eLevelObjectType.ToxicMon:
			{
				createMovableFloor = true;
				newObject = _objectPool.Get(_floorPrefabPath);
			}
			break;

			case eLevelObjectType.SmallFloor:
			{
				newObject = _objectPool.Get(_smallFloorPrefabPath);
				// Small floors and moving floors come from the same pooled prefab, so the tag is
				// set on every use.
				newObject.tag = "Untagged";
			}
			break;

			// Moving Floor Type
			//	- 프로퍼티 Value1은 이동 가능한 속도를 의미합니다.
			//	- 프로퍼티 Value2은 최대 X 크기를 의미합니다. (이동 구간) 최소로 될 경우 매우 짧은 바닥을 반복해서 생성됩니다.
			case eLevelObjectType.MovingFloor_Zigzag:
			{
				newObject = _objectPool.Get(_smallFloorPrefabPath);
				newObject.tag = "MovingFloor";
				MovingFloor comp = newObject.AddComponent<MovingFloor>();
				comp.Velocity = resultOfDice.PropertyValue1;
				comp.ScaleX = resultOfDice.PropertyValue2;
				comp.Direction = MovingFloor.eDirection.Zigzag;
			}
			break;

			case eLevelObjectType.MovingFloor_Oneway:
			{
				newObject = _objectPool.Get(_smallFloorPrefabPath);
				newObject.tag = "MovingFloor";
				MovingFloor comp = newObject.AddComponent<MovingFloor>();
				comp.Velocity = resultOfDice.PropertyValue1;
				comp.ScaleX = resultOfDice.PropertyValue2;
				comp.Direction = MovingFloor.eDirection.Oneway;

				// 아래로 떨어지는 알고리즘이기 때문에 다음 바닥은 Oneway 바닥으로 생성하지 않는다.
				_notAllowedOnewayBlock = true;
			}
			break;

			case eLevelObjectType.DoubleSmallFloor:
			{
				newObject = _objectPool.Get(_doubleSmallFloorPrefabPath);
			}
			break;

			case eLevelObjectType.Unknown:
				Debug.LogError("[LevelController]Unknown level object type - " + _difficultyIndex);
				// Falls back to a plain floor, so the placement below still has an object to
				// position.
				newObject = _objectPool.Get(_floorPrefabPath);
				break;
		}

		// Floors sit at x 0; only y changes from floor to floor.
		_newLevelObjectPosition.y = _heightOfNextFloor;
		newObject.transform.position = _newLevelObjectPosition;
		newObject.transform.parent = _levelRootObject.transform;


		// 코인 객체가 층 단위마다 나오게 되어있음.
		if (_numberOnThisFloor.Value % GameData.BM.FloorsToOneCoin == 0)
		{
			// Every FloorsToOneCoin-th floor gets a coin. With a value of 5, floors 5, 10 and 15
			// do, each coin at a random x in -2.8 to 2.8 and 0.75 above the floor.
			GameObject coinObject = _objectPool.Get(_coinPrefabPath);
			Vector3 position = _newLevelObjectPosition;
			position.x = UnityEngine.Random.Range(-2.8f, 2.8f);
			position.y += 0.75f;
			coinObject.transform.position = position;
			coinObject.transform.parent = _levelRootObject.transform;
		}


		// A coin pocket needs a full-width floor, a floor number above 10, the pool reporting a
		// pocket through HasObject (only one is created ahead of use), and a random roll below
		// RatioToShowCoinPocket.
		if (createMovableFloor && _numberOnThisFloor > 10 && _objectPool.HasObject(_coinPocketPrefabPath) && (UnityEngine.Random.Range(0f, 1f) < GameData.BM.RatioToShowCoinPocket))
		{
			GameObject coinPocketObject = _objectPool.Get(_coinPocketPrefabPath);
			coinPocketObject.SetPositionY(_newLevelObjectPosition.y + 0.4f);
			coinPocketObject.transform.parent = _levelRootObject.transform;
		}

		// _newLevelObjectPosition still holds the floor's position here, so each extra object is
		// offset from its floor.
		GameObject additionalObject = null;
		switch (resultOfDice.Type)
		{
			case eLevelObjectType.Stone:
			{
				Stone comp	 = _objectPool.Get<Stone>(_stonePrefabPath);
				// Life is PropertyValue1 rounded to the nearest whole number. The stone sits at a
				// random x in -2 to 2, 0.8 above the floor.
				comp.Life	 = Mathf.RoundToInt(resultOfDice.PropertyValue1);
				if (comp.Life <= 0) { comp.Life = 3; }		// 잘못 입력되어 있는 경우.
				_newLevelObjectPosition.x = UnityEngine.Random.Range(-2f, 2f);
				_newLevelObjectPosition.y += 0.8f;
				additionalObject = comp.gameObject;
				additionalObject.transform.position = _newLevelObjectPosition;
			}
			break;
			
			case eLevelObjectType.PoisonGas:
			{
				PoisonGas comp	= _objectPool.Get<PoisonGas>(_poisonGasPrefabPath);
				// Poison gas is fixed at x -3.7 and 0.8 above the floor. PropertyValue1 sets its
				// scale and PropertyValue2 its activation period.
				_newLevelObjectPosition.x = -3.7f;
				_newLevelObjectPosition.y += 0.8f;
				additionalObject = comp.gameObject;
				additionalObject.transform.position = _newLevelObjectPosition;

				comp.SetScale(resultOfDice.PropertyValue1);
				comp.ActivatePeriodSeconds = resultOfDice.PropertyValue2;
			}
			break;

			case eLevelObjectType.SideAttacker:
			{
				// Side attackers add a spawner component to the floor itself, so no separate
				// object is parented. Velocity and pop delay come from the two property values.
				SideAttackerSpot comp = newObject.AddComponent<SideAttackerSpot>();
				comp.Pool = _objectPool;
				comp.Velocity = resultOfDice.PropertyValue1;
				comp.PopDelay = resultOfDice.PropertyValue2;
				comp.SignalPrefabPath = _sideAttackerSignalPrefabPath;
				comp.SideAttackerPrefabPath = _sideAttackerPrefabPath;
			}
			break;

			case eLevelObjectType.ToxicMon:
			{
				ToxicMon comp	= _objectPool.Get<ToxicMon>(_toxicMonPrefabPath);
				comp.DelaySecondsToNextDown = resultOfDice.PropertyValue1;
				comp.SecondsToDownFloor = resultOfDice.PropertyValue2;
				// ToxicMon stands at a random x in -2.8 to 2.8, 1.1 above the floor.
				_newLevelObjectPosition.x = UnityEngine.Random.Range(-2.8f, 2.8f);
				_newLevelObjectPosition.y += 1.1f;
				additionalObject = comp.gameObject;
				additionalObject.transform.position = _newLevelObjectPosition;
			}
			break;
		}

		if (additionalObject != null) {
			additionalObject.transform.parent = _levelRootObject.transform;
		}

		// Reached only after a normal floor; the early returns above leave the height unchanged.
		_heightOfNextFloor += _intervalHeightBetweenFloors;
	}

	public SideAttackerSpot CreateManualedSideAttackSpot()
	{
		// Builds a bare spawner under the level root with Manualed set. Velocity and pop delay are
		// left for the caller to set.
		GameObject pathRoot = new GameObject("ManualedSideAttackerSpot");
		pathRoot.transform.parent = _levelRootObject.transform;

		SideAttackerSpot comp = pathRoot.AddComponent<SideAttackerSpot>();
		comp.Manualed = true;
		comp.Pool = _objectPool;
		comp.SignalPrefabPath = _sideAttackerSignalPrefabPath;
		comp.SideAttackerPrefabPath = _sideAttackerPrefabPath;
		return comp;
	}

	/// <summary>
	/// Places the two plain floors above 1F that, together with 1F, make the three tutorial floors,
	/// then adds two coins 1 above the top floor at x -1.5 and 1.5. It raises _numberOnThisFloor to
	/// 3 and leaves _heightOfNextFloor on the top tutorial floor.
	/// </summary>
	private void CreateTutorialFloors()
	{
		_newLevelObjectPosition = Vector3.zero;
		_heightOfNextFloor += _intervalHeightBetweenFloors;		// 1F는 이미 있다.

		// 튜토리얼 층은 벽을파는 튜토리얼을 진행할 수 있도록 3층을 생성한다.
		for (int n = 1; n < 3; ++n)
		{
			_numberOnThisFloor++;

			GameObject newObject = _objectPool.Get(_floorPrefabPath);
			_newLevelObjectPosition.y = _heightOfNextFloor;
			newObject.transform.position = _newLevelObjectPosition;
			newObject.transform.parent = _levelRootObject.transform;

			_heightOfNextFloor += _intervalHeightBetweenFloors;
		}

		// Takes back the loop's last step, so CreateLevel's own increment does not leave an empty
		// gap.
		_heightOfNextFloor -= _intervalHeightBetweenFloors;

		// 튜토리얼을 위한 코인 생성.
		GameObject coinObject = _objectPool.Get(_coinPrefabPath);
		// _newLevelObjectPosition still holds the top tutorial floor's position.
		Vector3 pos = _newLevelObjectPosition;
		pos.x = -1.5f;
		pos.y ++;
		coinObject.transform.position = pos;
		coinObject.transform.parent = _levelRootObject.transform;

		GameObject coinObject2 = _objectPool.Get(_coinPrefabPath);
		pos.x = 1.5f;
		coinObject2.transform.position = pos;
		coinObject2.transform.parent = _levelRootObject.transform;
	}

	private void Create100FClearFloor()
	{
		GameObject newObject = _objectPool.Get(_floorPrefabPath);
		_newLevelObjectPosition.y = _heightOfNextFloor;
		newObject.transform.position = _newLevelObjectPosition;
		newObject.transform.parent = _levelRootObject.transform;

		// The balloon is created directly rather than taken from the pool, 2.9 above the final
		// floor, and is not parented to the level root.
		GameObject cloud = MonoBehaviour.Instantiate(Resources.Load<GameObject>("Prefabs/AirBalloon"));
		cloud.gameObject.SetPositionY(_heightOfNextFloor + 2.9f);
	}

	private void SetMapTheme(int mapID, Camera targetCamera)
	{
		CalmeRel.GameInfoRecord record = SceneDirector.Instance.GetTable("Map").GetRecord(mapID);
		if (record == null) { Debug.LogError("[LevelController]not found map data - " + mapID); return; }

		// Each map record supplies its own floor, small floor, stone and side attacker prefabs.
		_floorPrefabPath				= record.GetResourcePath("Floor"); 
		_smallFloorPrefabPath			= record.GetResourcePath("SmallFloor"); 
		_doubleSmallFloorPrefabPath		= record.GetResourcePath("DoubleSmallFloor"); 
		_stonePrefabPath				= record.GetResourcePath("Stone"); 
		_sideAttackerPrefabPath			= record.GetResourcePath("SideAttacker"); 

		// Creates objects ahead of use in the listed counts, for example 12 floors, 30 side
		// attackers and 1 coin pocket.
		_objectPool.CreateObject(_floorPrefabPath			, 12);
		_objectPool.CreateObject(_smallFloorPrefabPath		, 12);
		_objectPool.CreateObject(_doubleSmallFloorPrefabPath,  5);
		_objectPool.CreateObject(_stonePrefabPath			,  8);
		_objectPool.CreateObject(_sideAttackerPrefabPath	, 30);
		_objectPool.CreateObject(_poisonGasPrefabPath		,  8);
		_objectPool.CreateObject(_sideAttackerSignalPrefabPath, 8);
		_objectPool.CreateObject(_toxicMonPrefabPath		,  2);

		_objectPool.CreateObject(_coinPrefabPath			,  3);
		_objectPool.CreateObject(_coinTrailPrefabPath		, 10);
		_objectPool.CreateObject(_coinPocketPrefabPath		,  1);
		_objectPool.CreateObject(_acquiredCoinPopupPrefabPath, 5);

		// 카우보이 일 때만 생성.
		if (_player.CharacterType == eCharacterType.Cowboy)
		{
			// Depends on the player's character when the theme is set; a player swapped in later
			// through SetPlayer does not change this.
			_objectPool.CreateObject(_cowboyShotPrefabPath		,  1);
		}

		Color color = record.GetFieldData<Color>("BG Color");
		// The map's BG Color is applied to the camera with alpha forced to 0.
		color.a = 0f;
		targetCamera.backgroundColor = color;
	}
}
