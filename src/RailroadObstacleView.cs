/*
 * Shows a railroad obstacle. InitView creates a progress bar and adds a trap sign to the mini-map.
 * Start turns the object across the track with a random tilt. Update follows the model's position
 * and refreshes the bar with the health fraction and a countdown.
 */
using System;
using UnityEngine;

public class RailroadObstacleView : BaseView<RailroadObstacle, RailroadObstacleContext> {
	
	#region Fields
	
    ObstacleProgressBar _progressBar;

    #endregion
    
    #region Methods

    public override void InitView(RailroadObstacle model, RailroadObstacleContext context) {
        
        base.InitView(model, context);

        _progressBar = ObstacleProgressBar.Create(transform);
        UIManager.instance.MiniMap.AddSign(MiniMap.EMinimapPart.Trap, model.Position);
	}
	
	void Start()
	{
		SpecialModifiersContext specialModifiersContext = SpecialModifiers.Context;

		Vector3 obstacleDirection = this.Model.ObstacleRailroadDirection;
		float angle = specialModifiersContext.obstacleSectorRotation;
		// A random factor between -1 and 1 puts the angle anywhere within ± obstacleSectorRotation
		// degrees.
		angle *= UnityEngine.Random.value * 2.0f - 1.0f;

		// Turns the direction 90° about Y, mapping (x, z) to (z, −x), so the obstacle lies across
		// the track.
		obstacleDirection = new Vector3(obstacleDirection.z, obstacleDirection.y, -obstacleDirection.x);

		this.transform.localRotation = Quaternion.FromToRotation(DefaultConstants.RailroadDirection, obstacleDirection) * this.transform.localRotation;
		this.transform.Rotate(Vector3.forward * angle);
	}

    public void Update() {

       if (Model != null)
       {
          this.transform.parent.position = Model.Position;
          
          if (Model.showUITimeLife) 
          {
            // DestructionTime 125.7 gives 2 minutes and (int)5.7 = 5 seconds, shown as "2:05"
            // after padding.
            int minutes = (int)Mathf.Floor(Model.DestructionTime / 60.0f);
            int seconds = (int)(Model.DestructionTime % 60);
            string timeString = minutes + ":";
            if( seconds < 10 )
            {
            	timeString += "0";
            }
            timeString += seconds;
            _progressBar.UpdateBar(Model.Hp/Model.BaseHP, timeString, 0.5f);
          }
       }
    }

    protected override void OnDestroyView()
    {
        // The bar is hidden before the base teardown runs.
        _progressBar.Visible = false;
    	base.OnDestroyView();
    }
    #endregion
}
