/// <summary>
/// Serializable tender settings; both coal masses default to 10,000.
/// </summary>
[System.Serializable]
public class TenderContext : BaseContext
{
    public string name = "Default Tender";
    public float maxCoalMass = 10.0f * 1000.0f;
    public float initCoalMass = 10.0f * 1000.0f;
}
