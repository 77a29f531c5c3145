/// <summary>
/// Обработчик изменения
/// </summary>
public interface IFeatureToggleObserver
{
    /// <summary>
    /// Реагирует на инициализацию фичи (однократно)
    /// </summary>
	void OnFeatureInit(FeatureRef key, bool value);
    /// <summary>
    /// Реагирует на изменение поведения
    /// </summary>
	void OnFeatureToggled(FeatureRef key, bool newValue);
}
