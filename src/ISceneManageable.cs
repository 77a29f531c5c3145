/// <summary>
/// Scene object updated with a time delta and torn down by Destroy.
/// </summary>
public interface ISceneManageable
{
    void UpdateScene(float dt);
    void Destroy();
}
