/*
 * Static helpers that prepare a train for an action scene and create view controllers for effect
 * blocks.
 */
#region Using Directives

using Damage.ProjectileBlocks;

#endregion

public static class GameBootstrap
{
    public const float TrainDefaultOffset = 20.0f;

    public static void InitTrain(Train train)
    {
        train.ResetMoveables();

        train.UpdateJoints();

        Train.Factory.Instance.InitActionViewController(train);

        float offset = SpecialModifiers.Context.trainOffsetFromLevelBeginning;
        Landscape.instance.Railroad.InitMovableObjects(train, true, offset);
        // Example: mileage 100 and a level offset of 50 place the train at 130, since the default
        // 20 is subtracted.
        train.SetOffsetPosition(train.MileageMeters + offset - TrainDefaultOffset);

        train.DefaultLength = train.Length;

        ActionSceneController.instance.enabled = true;
    }
    public static void EffectInit(EffectContext context, EffectBlock effect)
    {
        EffectBlock.Factory.Instance.CreateVCFromModel(effect);
    }

}
