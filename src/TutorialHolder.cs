using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;

#region Tutorial Architecture Design

/**
Система тутариала тотовая работает на основе мановского компонента
TutorialHolder - обьект который хранит в себе данные о каждом туториале
прикреплён, как правило, к обьектам сцены типа MainMenu.
Каждый туториал имеет ГУИД, который уникально идентифицирует тутариал в глобальной данных.

TutorialManager - точка входа для всех действий связанных с Тутариалом.
Менеджер совершает следующие опрерации:
    1) При инициализации игры создаётся экземпляр менеджера. В процеес происходит полная загрузка
и анализ тутариала.
    2) при создании стационарных обьектов, таких как сцена, регистрирует их у менеджера
по уникальному ГУИДу тутариала.
    3) при действиях связанных с активацией тутариал обращаемся в менеджер по ключу ГУИДУ,
тем самым менеджер получает точку входа для запуска заготовленных действий.
**/

#endregion

[Serializable]
public class TutorialHolder : MonoBehaviour
{
	/// <summary>
	/// Key in the manager's map; a second holder with the same guid is skipped with a warning when
	/// the tutorials are loaded.
	/// </summary>
	public GuidContext  guid;
	public GameUsage    gameUsage;
	/// <summary>
	/// Plain hint type and trigger settings; nothing in the manager reads them.
	/// </summary>
	public EHintType    hintType;
	public EHintTrigger trigger;

	/// <summary>
	/// Panel offset is 2D, object offset is 3D.
	/// </summary>
	public Vector2 panelOffset;
	public Vector3 objectOffset;

	/// <summary>
	/// Scenario steps for this hint, such as wait or unpause actions.
	/// </summary>
	public ActionManager scenario;

    /// <summary>Allowed scenes which hint could work</summary>
    [EnumFlag]
    public ESceneType allowSceneType = ESceneType.WorldMap | ESceneType.Station | ESceneType.Action;

    #region Hint data

    /// <summary>
    /// Old version of hints. Test or replace not release hints data.
    /// </summary>
    [Multiline]
    [HideInInspector]
    [Obsolete("Use hints instead")]
    public List<string> hintTexts;

    /// <summary>
    /// Array of hints.
    /// Allow to add new hints by using this parameter.
    /// </summary>
    public List<HintData> hints;
    #endregion
}
