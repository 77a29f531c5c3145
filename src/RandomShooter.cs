/*
 * Spawns mini-games and railroad obstacles as the user train's mileage grows, and instantiates
 * world objects once their distance is passed. A static instance set in Awake is driven through
 * the static Update(dTime); Init must run first to set the first spawn mileage. Each time mileage
 * reaches that threshold, a mini-game is built at the railroad point for half the world's
 * horizontal length, plus a random obstacle when the mini-game is not dynamic, and the threshold
 * advances. OnDestroy or Fini tear the instance down.
 */
using System;
using UnityEngine;
using ModelPart;
using Object = UnityEngine.Object;

public class RandomShooter : MonoBehaviour
{
	[Serializable]
	public class ScenarioItem
	{
	  public SpawnGroup spawnPoint;
	  public float delayTime;
	  public CharacterHolder character;
	  public TransportHolder tranport;
	}

	[Serializable]
	public class WorldObjectsScenario
	{
		public GameObject contextHolder;
		public float creationDistance;
		
		public bool Created { get; set; }
	}

	public RailroadObstacleHolder[] roadObstacles;
	public FlockContextHolder[] roadFlocks;

	public WorldObjectsScenario[] worldObjectsScenario;
	
  public GameObject miniGamePrefab;
  public ScenarioItem[] scenario;
  public float roadObstacleMillageMin = 100;
  public float roadObstacleMillageMax = 200;
  public bool spawnEnable = true;
  public bool onlyOnce;
  public bool inited;
  public static RandomShooter instance = null;
  public float[] roadObstacleMilages;
  private float _roadObstacleMillage = 0.0f;
  private MiniGame _miniGame;
	
	public bool Complete { get; set; }
	
  private int _currentObstalceMilageIndex = -1;

  public void Awake()
  {
		instance = this;
		// A disabled spawner reports itself complete from the start.
		Complete = !spawnEnable;
  }

  public void Init()
  {
    _roadObstacleMillage = GetRoadObstacleMillage();
  }

  public static void Fini()
  {
    if (instance != null)
      DestroyImmediate(instance.gameObject);
    instance = null;
  }

  protected void OnDestroy()
  {
    if (_miniGame != null)
    {
      // Only the most recent mini-game is held in _miniGame, so earlier spawns are not removed
      // here.
      Singleton<MiniGameManager>.instance.Remove(instance._miniGame);

      instance._miniGame.Destroy();
      _miniGame = null;
    }
    instance = null;
  }

  private float GetRoadObstacleMillage(bool isAmendment = true)
  {
    // With a non-empty list the index starts at -1 and cycles 0, 1, ..., n-1, 0, and isAmendment
    // is ignored.
    int obstacleMilageCount = roadObstacleMilages.Length;
    if (obstacleMilageCount > 0)
    {
      this._currentObstalceMilageIndex = (this._currentObstalceMilageIndex + 1 == obstacleMilageCount)
        ? 0
        : this._currentObstalceMilageIndex + 1;

      return roadObstacleMilages[this._currentObstalceMilageIndex];
    }
    else
    {
      // Raises min and max to at least 75, so the amended range below never starts under 5.
      this.roadObstacleMillageMin = Mathf.Clamp(this.roadObstacleMillageMin, 75.0f, this.roadObstacleMillageMin);
      this.roadObstacleMillageMax = Mathf.Clamp(this.roadObstacleMillageMax, 75.0f, this.roadObstacleMillageMax);
		 
      if (isAmendment)
      {
        // Amended range: min 100 and max 200 give a value between 30 and 130; only Init asks for
        // it.
        return UnityEngine.Random.Range(roadObstacleMillageMin - 70, roadObstacleMillageMax - 70);
      }
		  else
      {
        return UnityEngine.Random.Range(roadObstacleMillageMin, roadObstacleMillageMax);
      }
    }
  }

  public static void Update(float dTime)
  {
		if ( instance == null )
		{
			return;
		}
		
		instance.UpdateInternal( dTime );
  }

  private void UpdateInternal(float dTime)
  {
    if (instance == null) 
		{
			return;
		}

    Vector3 position;
    Vector3 direction;
    RailroadHelper.GetRailroadTransform(BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.worldLengthHor / 2, out position, out direction);
	
    // No spawns and no world objects while spawning is disabled or the train has no locomotive.
    if ((instance.spawnEnable == false) || (Train.userTrain.Locomotive == null))
		{
			return;
		}

    // Periodic mode fires whenever mileage passes the threshold; onlyOnce mode fires a single time
    // and spawns at railroad distance 0 instead.
    if ((!onlyOnce && (_roadObstacleMillage <= Train.userTrain.MileageMeters)) || (onlyOnce && (!inited)))
    {
	  inited = true;
      // The threshold moves forward by an unamended interval, for example 50 plus a value from 100
      // to 200.
      _roadObstacleMillage += GetRoadObstacleMillage(false);
      if ((roadObstacles.Length > 0))
      {
	    Vector3 spawnPosition;
	    Vector3 spawnDirection;
        RailroadHelper.GetRailroadTransform(onlyOnce ? 0 : BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.worldLengthHor / 2, out spawnPosition, out spawnDirection);
  
        _miniGame = MiniGame.Factory.Instance.CreateModelFromPrefab(miniGamePrefab);
        MiniGame.Factory.Instance.CreateVCFromModel(_miniGame);
        Singleton<MiniGameManager>.instance.Add(_miniGame);
        _miniGame.Position = spawnPosition;
        _miniGame.Direction = spawnDirection;
        _miniGame.GenerateMiniGameObjectsScheme();
        _miniGame.CreateMiniGameObjects(true);
        _miniGame.UpdateBounds(); 
        // Static mini-games also get an obstacle picked at random from roadObstacles, at the same
        // position and direction.
        if (!_miniGame.IsDynamic)
        {
     		RailroadObstacle ro = RailroadObstacle.Factory.Instance.CreateModel(roadObstacles[UnityEngine.Random.Range(0, roadObstacles.Length)].Context);
      		ro.Position = spawnPosition;
      		ro.ObstacleRailroadDirection = spawnDirection;       	
      		RailroadObstacle.Factory.Instance.CreateVCFromModel(ro);
        }
      }
    }
	
	foreach (WorldObjectsScenario worldObject in worldObjectsScenario)
	{
		// Each world object is created once, after mileage reaches its distance; a missing context
		// holder still marks it created.
		if ((!worldObject.Created) && (worldObject.creationDistance <= Train.userTrain.MileageMeters))
		{
			worldObject.Created = true;
			
			if (worldObject.contextHolder)
			{
				BaseContext context = worldObject.contextHolder.GetComponent<IBaseHolder>().GetContext();
				context.InstantiateMVC();
			}		
		}
	}
  }
}
