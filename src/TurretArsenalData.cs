/// <summary>
/// Кэш для професии сборщик:
/// - информация из турели
/// - конекст турели
/// </summary>

public class TurretArsenalData
{
    /// <summary>
    /// Resolves the turret context once so arsenal views reuse it instead of reloading it from save
    /// data.
    /// </summary>
    public TurretArsenalData(TurretSaveData turretSaveData)
    {
        SaveData = turretSaveData;
        Context = turretSaveData.GetTurretContext();
    }

    public TurretSaveData SaveData { get; private set; }
    public TurretContext Context { get; private set; }
}
