using UnityEngine;

[ExecuteInEditMode]
public class RailroadMovableObjectSimulator : MonoBehaviour, ICoursable, IRailroadMovable
{
	private const float VectorSize = 10.0f;
	private bool _useRailroadOffsetMovement;
	private IRailroadMovable _movableHead;
	private Vector3 _defaultOffset;
	/// <summary>
	/// Starts with length 0; setting Length replaces it with a fresh instance, and Awake calls Init
	/// on whichever instance exists then.
	/// </summary>
	private RailroadMovableTestObject _movableTestObject = RailroadMovableTestObject.Instantiate(0.0f);
	private readonly Vector3 _yOffset = new Vector3( 0.0f, 1.5f, 0.0f );

	public void ApplyMovement( ref Vector3 direction, ref Vector3 offset, bool init )
	{
		this.Direction = direction;

		if ( init )
		{
			Transform offsetTransform = this.OffsetTransform;			
			// Height above the railroad point is the offset transform's world position, or zero
			// without one, plus 1.5 units up.
			Vector3 offsetPositionY = ((offsetTransform == null) ? Vector3.zero : offsetTransform.position) + this._yOffset;
			this.transform.position = this.Data.RailroadPosition + offsetPositionY;
		}
		
		else if ( this._useRailroadOffsetMovement && this._movableHead != null )
		{
			// Moves by the change in gap to the head: if the gap was (5,0,0) and is now (4,0,0),
			// the object shifts by (1,0,0) and the new gap is stored.
			Vector3 offset2 = this._movableHead.Data.RailroadPosition - this.Data.RailroadPosition;
			this.transform.position += this._defaultOffset - offset2;
			this._defaultOffset = offset2;
		}
	}

	public void ResetMoveable()
	{
	}

	public RailroadMovementData Data
	{
		get { return this._movableTestObject.Data;}
		set {}
	}

	public float Length
	{
		get { return this._movableTestObject.Length; }
		set { this._movableTestObject = RailroadMovableTestObject.Instantiate( value ); }
	}

	public Vector3 Position { get; set; }

	public Vector3 Direction
	{
		get { return this.transform.right; }
		set { this.transform.right = value; }
	}

	public void SetPosition( Vector3 position )
	{
	}

	public void SetDirection( Vector3 direction )
	{
	}

	public IRailroadMovable MovableHead
	{
		get {return this._movableHead;}
		set 
		{ 
			this._movableHead = value; 
			// The head must be non-null here because its Data is read to seed the gap that
			// ApplyMovement compares against.
			this._defaultOffset = this._movableHead.Data.RailroadPosition - this.Data.RailroadPosition; 
		}
	}

	public Transform OffsetTransform { get; set; }

	public float MaxDeviationAngle { get; set; }

	public Railroad Railroad { get; set; }

	public bool UseRailroadOffsetMovement
	{
		get { return this._useRailroadOffsetMovement; }
		set { this._useRailroadOffsetMovement = value; }
	}

	public void Awake()
	{
		this._movableTestObject.Init();
	}

	public void Start()
	{
	}


	protected void Update() 
	{
		Transform offsetTransform = this.OffsetTransform;
		Vector3 offsetPositionY = ((offsetTransform == null) ? Vector3.zero : offsetTransform.position) + this._yOffset;

		RailroadMovementData data = this._movableTestObject.Data;

		if (!this._useRailroadOffsetMovement)
		{
			this.transform.position = data.RailroadPosition + offsetPositionY;
		}

		Vector3 simulatorPosition = this.transform.position;
		Vector3 simulatorVector = this.transform.right;

		// Draw simulator direction
		this.DrawDirection( simulatorPosition, simulatorVector, ref simulatorVector, Color.yellow, false );

		// Draw rear vector
		this.DrawDirection( data.RailroadRearPosition + offsetPositionY, data.RailroadRearVector.normalized, ref simulatorVector, Color.white, true );
		
		// Draw Front vector
		this.DrawDirection( data.RailroadFrontPosition + offsetPositionY, data.RailroadFrontVector.normalized, ref simulatorVector, Color.magenta, true );
	}

	private void DrawDirection( Vector3 position, Vector3 direction, ref Vector3 defaulDireciton, Color defaulColor, bool checkAngle )
	{
		Color color = defaulColor;
		if ( checkAngle )
		{
			// The dot product of two unit vectors is the cosine, so 0.5 gives 60 degrees; a dot
			// slightly above 1 yields NaN, which fails the comparison and keeps the default color.
			float angle = Mathf.Acos( defaulDireciton.x * direction.x + defaulDireciton.y * direction.y + defaulDireciton.z * direction.z ) * Mathf.Rad2Deg;
			if ( angle > this.MaxDeviationAngle )
			{
				color = Color.red;
			}
		}
	}
}
