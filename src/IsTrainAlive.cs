/// <summary>
/// Caches the user train and the hero character at initialization, then completes once either is
/// gone. That means a null train or locomotive, locomotive HP at or below zero, or a hero that is
/// null, at or below zero HP, removed or preparing to die.
/// </summary>
public class IsTrainAlive : GameAction
{

    private Train _train;
    private Character _hero;
 
    public override GameActionType Actiontype
    {
        get { return GameActionType.TrainAction; }
    }

    protected override void InitializeInternal()
    {
        _train = Train.userTrain;
        _hero = CharacterManager.instance.HeroCharacter();
    }

    public override bool IsComplete
    {
        get
        {
            return (_train == null || _train.Locomotive == null || _train.Locomotive.Hp <= 0 || _hero == null || _hero.Hp <= 0 || _hero.IsRemoved || _hero.IsPreparingToDeath);
        }
    }

    public override void UpdateAction(float dt)
    {

    }
}
