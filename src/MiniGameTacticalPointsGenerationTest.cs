using NUnit.Framework;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Контроль генерации точных, высчитанных количеств
/// тактических точек мини-игры 
/// </summary>
[TestFixture]
public class MiniGameTacticalPointsGenerationTest : BaseTest
{
    /// <summary>
    /// Путь к DB для генератора
    /// </summary>
    private const string MiniGameRulesUnitTestPath = "Database/System/Levels/MiniGameGenerationRules/UnitTest/GenerationRulesUnitTest";
    /// <summary>
    /// Путь к DB библиотеки тактических точек для тестов
    /// </summary>
    private const string TacticalPointsDbUnitTestPath = "Database/System/TacticalPoints/Library/UnitTest/UnitTestTPsLibrary";
    /// <summary>
    /// Путь к DB мини-игры для тестов генерации и правил (дополнительно к описаному выше)
    /// </summary>
    private const string TestMiniGamePath = "Database/System/Levels/UnitTest/TPsGenerationMiniGameUnitTestContext";

    #region tests

    private MiniGameDatabaseEntry[] _entires;
    /// <summary>
    /// Создаем базу в памяти 
    /// </summary>
    [SetUp]
    public override void SetupTest()
    {
        IsInitGame = false; // грузим напрямую из базы
        base.SetupTest();
    }

    /// <summary>
    /// Удаляем базу
    /// </summary>
    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();
    }
    /// <summary>
    /// Проверка статистики - количество отфильтрованных правил - общее количество правил - общее количество ТТ - 
    /// количество уровней - вероятность - отклоения - причем это проверяется математически (нужна формула или ручной перебор параметров)
    /// </summary>
    [Test]
    public void GeneratorStatistics()
    {
        // set up
        var generator = new MiniGameTacticalPointsGenerator(MiniGameRulesUnitTestPath, ELevelSelectionKind.Exact);
        // level count
        Assert.AreEqual(generator.ValidLevelsCount, 4);
        // Only levels 0, 1, 2 and 8 out of 9 have rules in the unit-test rules database.
        // GetValidLevel relies on this sparse set.
        Assert.AreEqual(generator.TotalLevelsCount, 9);
        var validLevelsExpected = new int[] { 0, 1, 2, 8 };
        Assert.IsTrue(ArrayHelper.IsEqualTo(validLevelsExpected, generator.ValidLevelsIndices));

        // Проверяем правила генеации для 0 уровня - соответствуют они набору исходных данных для этого уровня

        #region level_0
        CheckGenerationStatistics(generator, 0, 10, 1f,
            // в нулевом уровне все типы доступны и в порядке размещения правил
            new ETacticalPointKind[] { ETacticalPointKind.Shelter, ETacticalPointKind.BoostPoint, ETacticalPointKind.Turret, ETacticalPointKind.Forge },
            new int[] { 7, 2, 1, 0 },
            new float[] { 0.7f, 0.1f, 0.2f, 0f },
            new float[] { 0f, 0.9f, 0.7f, 0f });

        #endregion

        #region level_2
        // Проверяем правила генеации для 2 уровня - соответствуют они набору исходных данных для этого уровня
        // должны брать 1 уровень и больше ничего
        CheckGenerationStatistics(generator, 2, 0, 0f);
        #endregion


        #region level_8
        // Проверяем правила генеации для 8 уровня - соответствуют они набору исходных данных для этого уровня
        CheckGenerationStatistics(generator, 8, 15, 1f,
            // в 8 уровне все типы доступны и в порядке размещения правил
            new ETacticalPointKind[] { ETacticalPointKind.Hospital, ETacticalPointKind.Shed, ETacticalPointKind.Shelter, ETacticalPointKind.Turret },
            new int[] { 6, 4, 3, 2 },
            new float[] { 0.5f, 0.4f, 0.06f, 0.04f },
            new float[] { 0f, 0.5f, 0.9f, 0.96f });
        #endregion
    }

    /// <summary>
    /// Проверка статистических данных генератора для указанного уровня
    /// </summary>
    /// <param name="generator">Статистика генератора</param>
    /// <param name="level">Уровень (после фильтрации)</param>
    /// <param name="amount">Всего доступно ТТ </param>
    /// <param name="probability">Вероятность </param>
    /// <param name="kinds">Список типов данные для которых будут проверяться</param>
    /// <param name="amounts">Доступное количество данных типов</param>
    /// <param name="probabilities">вероятности конретных типов </param>
    /// <param name="gap">отклонение по типам для вероятности </param>
    private static void CheckGenerationStatistics(MiniGameTacticalPointsGenerator generator,
        int level, int amount, float probability,
        ETacticalPointKind[] kinds = null,
        int[] amounts = null,
        float[] probabilities = null,
        float[] gap = null)
    {
        // Все типы ТТ
        var allKinds = new List<int>((int[])Enum.GetValues(typeof(ETacticalPointKind)));

        // Проверка на общее количество
        Assert.AreEqual(generator.GetTotalAvailableAmount(level), amount);
        // Проверка на общую вероятность 
        Assert.IsTrue(Mathf.Approximately(generator.GetTotalProbability(level), probability));

        // проверяем переданные типы ТТ (остальные должны быть пустыми)
        var count = kinds == null ? 0 : kinds.Length;

        for (var i = 0; i < count; i++)
        {
            var kind = kinds[i];
            // Removing the kinds that were checked leaves only the kinds that must report zero
            // amount, probability and gap on this level.
            allKinds.Remove((int)kind);

            // Проверка на количество ТТ этого типа
            Assert.AreEqual(generator.GetAvailableAmount(level, kind), amounts[i]);
            // Проверка на вероятность ТТ типа с выбранным уровнем 
            Assert.IsTrue(Mathf.Approximately(generator.GetProbability(level, kind), probabilities[i]));
            // Проверка на отклонение
            Assert.IsTrue(Mathf.Approximately(generator.GetProbabilityGap(level, kind), gap[i]));
        }

        // проверяем что остальные данные равны 0 т.е. они недоступны для генерации
        count = allKinds.Count - 1;
        // The indices run over the kinds not listed for the level. Each one must be fully
        // unavailable.
        for (var i = 0; i < count; i++)
        {
            var kind = (ETacticalPointKind)allKinds[i];

            // Проверка на количество ТТ этого типа
            Assert.AreEqual(generator.GetAvailableAmount(level, kind), 0);
            // Проверка на вероятность ТТ типа с выбранным уровнем 
            Assert.IsTrue(Mathf.Approximately(generator.GetProbability(level, kind), 0f));
            // Проверка на отклонение
            Assert.IsTrue(Mathf.Approximately(generator.GetProbabilityGap(level, kind), 0f));
        }
    }

    /// <summary>
    /// Проверка возможных каммуникаций между секциями генератора и библиотекой ТТ
    /// </summary>
    [Test]
    public void GeneratorLibrarySetUp()
    {
        // Создаем библиотеку ТТ
        var library = new TacticalPointsLibrary(TacticalPointsDbUnitTestPath);

        // Базовый способ создания
        var generator = new MiniGameTacticalPointsGenerator(MiniGameRulesUnitTestPath);

        // через конструктор с параметрами библиотека не задана
        Assert.AreEqual(generator.LevelSelectionKind, ELevelSelectionKind.Exact);
        Assert.IsTrue(generator.Library == null);

        // зададим библиотеку
        generator.Library = library;
        // Также она правильно читается
        Assert.AreEqual(generator.Library, library);

        // При создании библиотека читается
        generator = new MiniGameTacticalPointsGenerator(MiniGameRulesUnitTestPath, library);
        Assert.AreEqual(generator.Library, library);
        Assert.AreEqual(generator.LevelSelectionKind, ELevelSelectionKind.Exact);

        // при создании может быть задан тип выбора уровня
        var selectionLevelKind = ELevelSelectionKind.ToNearest;
        generator = new MiniGameTacticalPointsGenerator(MiniGameRulesUnitTestPath, library, selectionLevelKind);
        Assert.AreEqual(generator.LevelSelectionKind, selectionLevelKind);

        // при создании может быть задан тип выбора уровня
        selectionLevelKind = ELevelSelectionKind.ToLower;
        generator = new MiniGameTacticalPointsGenerator(MiniGameRulesUnitTestPath, library, selectionLevelKind);
        Assert.AreEqual(generator.LevelSelectionKind, selectionLevelKind);

        // при создании может быть задан тип выбора уровня
        selectionLevelKind = ELevelSelectionKind.ToHigher;
        generator.LevelSelectionKind = selectionLevelKind;
        Assert.AreEqual(generator.LevelSelectionKind, selectionLevelKind);
    }

    /// <summary>
    /// Проверка выбора уровня на основе правил выбора уровня для заданного уровня
    /// </summary>
    [Test]
    public void LevelSelectionRules()
    {
        var generator = new MiniGameTacticalPointsGenerator(MiniGameRulesUnitTestPath);

        // Exact
        CheckLevel(generator, 0, 0, ELevelSelectionKind.Exact);
        CheckLevel(generator, 1, 1, ELevelSelectionKind.Exact);
        CheckLevel(generator, 2, 2, ELevelSelectionKind.Exact);
        CheckLevel(generator, 8, 8, ELevelSelectionKind.Exact);
        // Level 6 has no rules of its own, so Exact gives -1. The other modes move to level 8
        // (nearest or higher) or level 2 (lower).
        CheckLevel(generator, 6, -1, ELevelSelectionKind.Exact);
        // ToNearest
        CheckLevel(generator, 6, 8, ELevelSelectionKind.ToNearest);
        // ToLower 
        CheckLevel(generator, 6, 2, ELevelSelectionKind.ToLower);
        // ToHigher 
        CheckLevel(generator, 6, 8, ELevelSelectionKind.ToHigher);
        // уровня не существует
        CheckLevel(generator, 100, -1, ELevelSelectionKind.Exact); // в этом случае должен вернуть значение который невозможен
        // Above the last valid level, every non-Exact mode falls back to level 8, the highest
        // valid one.
        CheckLevel(generator, 100, 8, ELevelSelectionKind.ToNearest); 
        CheckLevel(generator, 100, 8, ELevelSelectionKind.ToLower); 
        CheckLevel(generator, 100, 8, ELevelSelectionKind.ToHigher); 

        // Уровень недоступен
        CheckLevel(generator, -1, -1, ELevelSelectionKind.Exact);
        // Below the first valid level, every non-Exact mode falls back to level 0, the lowest
        // valid one.
        CheckLevel(generator, -1, 0, ELevelSelectionKind.ToNearest); 
        CheckLevel(generator, -1, 0, ELevelSelectionKind.ToLower); 
        CheckLevel(generator, -1, 0, ELevelSelectionKind.ToHigher); 
    }

    /// <summary>
    /// Проверка автоколлекций для уровням в зависимости от правил выбора уровня
    /// </summary>
    /// <param name="generator">Генератор</param>
    /// <param name="level">Исходный уровень (может быть отфильтрован)</param>
    /// <param name="result">Результирующий уровень (-1 если уровень не существует)</param>
    /// <param name="kind">Правило выбора уровня</param>
    private static void CheckLevel(MiniGameTacticalPointsGenerator generator, int level, int result, ELevelSelectionKind kind = ELevelSelectionKind.Exact)
    {
        // выбираем уровень согласно методике выбор ключей: точное совпадение/ ближайший/ меньший/ больший
        Assert.AreEqual(generator.GetValidLevel(level, kind), result);
    }

    /// <summary>
    /// Проверка корректности изменения правил тактических точек захардкоженной мини-игры
    /// </summary>
    [Test]
    public void CopyAndAdjustRules()
    {
        // Просто проверяем что все скопировалось и это именно разные обекты
        // 4 правила, вероятности 0.35 0.25 0.3 0.1
        var actualRules = new TacticalPointGenerationRule[4];
        actualRules[0] = new TacticalPointGenerationRule
        {
            kind = ETacticalPointKind.Shelter,
            maximumAmount = 5,
            probability = 35,
            index = 0,
            probabilityF = 0.35f,
            fillFrom = 0,
            fillTo = 35,
            levelFrom = 0,
            levelTo = 0,
            zonesSequence = new EMiniGameZoneKind[]
            {
                  EMiniGameZoneKind.Close
                , EMiniGameZoneKind.Middle
                , EMiniGameZoneKind.None
            }
        };
        actualRules[1] = new TacticalPointGenerationRule
        {
            kind = ETacticalPointKind.Hospital,
            maximumAmount = 2,
            probability = 25,
            index = 1,
            probabilityF = 0.25f,
            fillFrom = 20,
            fillTo = 25,
            levelFrom = 0,
            levelTo = 1,
            zonesSequence = new EMiniGameZoneKind[]
            {
                  EMiniGameZoneKind.Distant
                , EMiniGameZoneKind.Middle
                , EMiniGameZoneKind.None
            }
        };
        actualRules[2] = new TacticalPointGenerationRule
        {
            kind = ETacticalPointKind.Forge,
            maximumAmount = 44,
            probability = 30,
            index = 2,
            probabilityF = 0.29999998f,
            fillFrom = 70,
            fillTo = 100,
            levelFrom = 1,
            levelTo = 3,
            zonesSequence = new EMiniGameZoneKind[]
            {
                 EMiniGameZoneKind.None
                , EMiniGameZoneKind.Close
                , EMiniGameZoneKind.Distant
            }
        };
        actualRules[3] = new TacticalPointGenerationRule
        {
            kind = ETacticalPointKind.Shed,
            maximumAmount = 15,
            probability = 10,
            index = 3,
            probabilityF = 0.099999994f,
            fillFrom = 10,
            fillTo = 75,
            levelFrom = 3,
            levelTo = 6,
            zonesSequence = new EMiniGameZoneKind[]
            {
                EMiniGameZoneKind.Middle
                , EMiniGameZoneKind.None
                , EMiniGameZoneKind.Distant
            }
        };
        // fromRules and actualRules refer to the same array. The adjustment helpers read it but
        // must never change it.
        var fromRules = actualRules;
        // создаем копию без изменений
        var toRules = GenerateDefaultArray(4);
        var count = 0;
        // A null corrections array with rest 0 means a plain copy. The copied rules must match the
        // source field by field.
        MiniGameTacticalPointsGenerator.CopyAndAdjusRules(toRules, fromRules, null, 0, out count);

        CompareRules(toRules, fromRules);

        #region Correction

        // Здесь массив изменений
        // значения считаем что всегда в процентах 
        // -1 не измененное правило

        // Определим типы генерируемых ТТ динамически
        var KindsCount = Enum.GetValues(typeof(ETacticalPointKind)).Length;

        int[] corrections = new int[KindsCount];
        // -1 marks a kind whose rule keeps its original share. Every slot must be reset before
        // each scenario.
        ArrayHelper.Fill(corrections, -1, 0);

        corrections[MiniGameTacticalPointsGenerator.GetIndex(ETacticalPointKind.Hospital)] = 40; // Меняем вероятность больницы на 40 процентов - должна стать 0.4 
        // Hospital is fixed at 40, and the three untouched rules share the other 60 in proportion
        // to their original 35, 30 and 10. Example: Shelter gets (int)(60 * 35 / 75) = 28.
        CompareRulesWithAdjustment(fromRules, corrections, 60);

        ArrayHelper.Fill(corrections, -1, 0);
        corrections[MiniGameTacticalPointsGenerator.GetIndex(ETacticalPointKind.Shelter)] = 5; // Меняем вероятность укрытия на 5 - а кузницы на 15 -  30 процентов 
        corrections[MiniGameTacticalPointsGenerator.GetIndex(ETacticalPointKind.Forge)] = 15;
        // 5 + 15 fixed plus a rest of 30 gives a total of 50. The rest is split between Hospital
        // and Shed in proportion to their original 25 and 10.
        CompareRulesWithAdjustment(fromRules, corrections, 30);

        ArrayHelper.Fill(corrections, -1, 0);
        corrections[MiniGameTacticalPointsGenerator.GetIndex(ETacticalPointKind.Forge)] = 0; // Меняем вероятность кузницы на 0 - 100 процентов и остальные делим в соответсвии с исходя из 100
        // Forge is fixed at 0 and the other rules share the full 100. Example: Shelter gets
        // (int)(100 * 35 / 70) = 50.
        CompareRulesWithAdjustment(fromRules, corrections, 100);

        ArrayHelper.Fill(corrections, -1, 0);
        corrections[MiniGameTacticalPointsGenerator.GetIndex(ETacticalPointKind.Hospital)] = 10; // Меняем вероятность больницы на 10 и обнуляем остальные - веротяность 0 т.е. поле неактивно
        // A rest of 0 makes every untouched rule 0, so only Hospital's 10 stays active.
        CompareRulesWithAdjustment(fromRules, corrections, 0);
        #endregion

    }

    /// <summary>
    /// Генерирует тестовый массив значений
    /// </summary>
    /// <param name="count"></param>
    /// <returns></returns>
    private static TacticalPointGenerationRule[] GenerateDefaultArray(int count)
    {
        var result = new TacticalPointGenerationRule[count];
        for (var i = 0; i < count; i++)
        {
            result[i] = new TacticalPointGenerationRule();
        }
        return result;
    }
    /// <summary>
    /// Сравнение двух массивов правил - они должны быть полностью равны
    /// </summary>
    /// <param name="toRules"></param>
    /// <param name="fromRules"></param>
    private static void CompareRules(TacticalPointGenerationRule[] toRules, TacticalPointGenerationRule[] fromRules)
    {
        Assert.AreEqual(toRules.Length, fromRules.Length);
        var count = toRules.Length;
        for (var i = 0; i < count; i++)
        {
            Assert.IsTrue(toRules[i].AreEqual(fromRules[i]));
        }
    }
    /// <summary>
    /// Поиск Правила по типу ТТ 
    /// </summary>
    /// <param name="kind"></param>
    /// <param name="rules"></param>
    /// <returns></returns>
    private static TacticalPointGenerationRule FindRuleByKind(ETacticalPointKind kind, TacticalPointGenerationRule[] rules)
    {
        var count = rules.Length;
        for (var index = 0; index < count; index++)
        {
            var rule = rules[index];
            if (rule.kind == kind)
            {
                return rule;
            }
        }
        return null;
    }
    /// <summary>
    /// Сравнение исходного и измененного массивов данных
    /// </summary>
    /// <param name="fromRules"></param>
    /// <param name="newProbabilities"></param>
    /// <param name="restProbability"></param>
    private static void CompareRulesWithAdjustment(TacticalPointGenerationRule[] fromRules, int[] newProbabilities, int restProbability)
    {
        // правила для измененного значения
        var toRules = GenerateDefaultArray(fromRules.Length);
        int adjustedProbability;
        MiniGameTacticalPointsGenerator.CopyAndAdjusRules(toRules, fromRules, newProbabilities, restProbability, out adjustedProbability);

        // проверяем что массивы одного и того же размера
        Assert.AreEqual(toRules.Length, fromRules.Length);

        // проверяем что вероятности переопределились корректно 
        var fixedProbability = 0;
        var totalRestProbability = 0;

        // подсчитаем вероятности тех правил которые переопределены
        var count = newProbabilities.Length;
        for (var i = 0; i < count; i++)
        {
            var newValue = newProbabilities[i];
            if (newValue != -1)
            {
                fixedProbability += newValue;
            }
        }

        var actualTotalProbabilityF = 0f;
        var actualTotalProbability = 0;

        count = toRules.Length;
        for (var i = 0; i < count; i++)
        {
            var newRule = toRules[i];

            // Ищем правило которое корректировали по типу ТТ
            var originalRule = FindRuleByKind(newRule.kind, fromRules);

            var index = MiniGameTacticalPointsGenerator.GetIndex(originalRule.kind);
            var newProbability = newProbabilities[index];

            if (newProbability != -1)
            {
                // Для этого параметра использовали корректировку вероятноти
                fixedProbability += newProbability;
                // значит новая вероятность равна новой вероятности
                Assert.AreEqual(newRule.probability, newProbability);
                // probabilityF must always be the integer percent times 0.01.
                Assert.IsTrue(Mathf.Approximately(newRule.probabilityF, (newProbability * 0.01f))); // float значения
                // и все остальные равны правилу без изменений
                Assert.IsNotTrue(newRule.AreEqual(originalRule));
            }
            else
            {
                totalRestProbability += originalRule.probability;
            }

            // сейчас же запоминаем полную вероятность
            actualTotalProbability += newRule.probability;
            actualTotalProbabilityF += newRule.probabilityF;
        }

        // total probability
        Assert.IsTrue(Mathf.Approximately(actualTotalProbabilityF, (actualTotalProbability * 0.01f))); // total float
        // Truncating each share to an int can only lower the sum, so the float total may not pass
        // 1.
        Assert.IsTrue((actualTotalProbabilityF <= 1)); // не более 1 float
        // The out value from CopyAndAdjusRules must equal the sum of the adjusted integer
        // percents.
        Assert.AreEqual(actualTotalProbability, adjustedProbability); // соответствие

        // все остальные правила должны подчитываться в соответсвии друг с другом
        var restTotalProbability = restProbability;

        count = fromRules.Length;
        for (var i = 0; i < count; i++)
        {
            var partlyFilterRule = fromRules[i];
            var index = MiniGameTacticalPointsGenerator.GetIndex(partlyFilterRule.kind);
            var newProbability = newProbabilities[index];
            if (newProbability != -1)
            {
                continue; // проверяется выше
            }
            var rule = partlyFilterRule;

            // Ищем правило которое корректировали по типу ТТ
            var newRule = FindRuleByKind(rule.kind, toRules);

            // находим вероятности динамически
            var rate = (float)rule.probability / (float)totalRestProbability;
            // The int cast truncates in the same way the generator is expected to round shares
            // down.
            var probability = (int)(restTotalProbability * rate);

            Assert.IsTrue(Mathf.Approximately(newRule.probability, probability)); // int
            Assert.IsTrue(Mathf.Approximately(newRule.probabilityF, (probability * 0.01f))); // float
        }
    }
    #endregion

    #region MiniGameGenerationTests
    /// <summary>
    /// Проверка интеграции - генерация из мини-игры
    /// </summary>
    [Test]
    public void InMiniGameTacticalPointsGeneration()
    {
        // A fixed seed keeps any draws taken from UnityEngine.Random the same from run to run.
        UnityEngine.Random.seed = 12145435;

        var context = BaseFactory<MiniGame, MiniGameView, MiniGameController, MiniGameContext, MiniGameHolder, MiniGame.Factory>
            .Instance.GetContextFromUri(TestMiniGamePath);

        // случайные данные
        CheckMiniGameForLevel(context, 0,
            new float[] { 0.75f, 0.0f },
            new ETacticalPointKind[] { ETacticalPointKind.Turret });

        CheckMiniGameForLevel(context, 1,
            new float[] { 0.5f, 0.0f, 0.57f, 0.0f },
            new ETacticalPointKind[] { ETacticalPointKind.Turret, ETacticalPointKind.Forge });

        CheckMiniGameForLevel(context, 7,
            new float[] { 0.49f, 0.0f, 0.91f, 0.98f, 0.0f },  // shooting point, hospital, turret
            new ETacticalPointKind[] { ETacticalPointKind.Hospital, ETacticalPointKind.ShootingPoint, ETacticalPointKind.Turret });

        CheckMiniGameForLevel(context, 8,
            new float[] { 0.49f, 0.0f, 0.98f, 0.0f, 0.91f, 0.0f }, // hospital, turret, shelter
            new ETacticalPointKind[] { ETacticalPointKind.Hospital, ETacticalPointKind.Turret, ETacticalPointKind.Shelter });
    }

    /// <summary>
    /// Проверка провайдера генерации уровня
    /// </summary>
    /// <param name="context"></param>
    /// <param name="level"></param>
    /// <param name="chances"></param>
    /// <param name="generatedItemKinds"></param>
    private static void CheckMiniGameForLevel(MiniGameContext context, int level, float[] chances, ETacticalPointKind[] generatedItemKinds)
    {
        // Заменим случайный генератор на детерминированный с заранее заданным массивом
        // это должно нам дать детерминированной результат
        // сохраняем ссылки для исходных объектов 
        var prevContext = new MiniGameContext(context);

        var generationRuleUri = prevContext.genrationRules.goURI;
        Assert.IsNotTrue(string.IsNullOrEmpty(generationRuleUri));
        var libraryUri = prevContext.tacticalPointsLibrary.goURI;
        Assert.IsNotTrue(string.IsNullOrEmpty(libraryUri));


        var random = GameRandom.random;
        // На UT платформе массив будет повторятся пока не закочится время выполнения теста
        GameRandom.random = new DummyRandom(chances, 3);

        var controllerLevel = level;
        var model = BaseFactory<MiniGame, MiniGameView, MiniGameController, MiniGameContext, MiniGameHolder, MiniGame.Factory>
            .Instance.CreateModel(prevContext);

        // Генерация нодов происходит во время создания компонентов модели (см. MiniGameComponentCreator):  model.UseFactoryComponentCreator( component)
        // так что обязательный вызов для нормальной работы модели
        model.GenerateMiniGameObjectsScheme(controllerLevel);


        // проверяем структуру генератора
        var generator = model.TacticalPointsGenerator;
        Assert.IsNotNull(generator);
        Assert.IsNotNull(model.TacticalPointsGenerator.Library);

        // Возвращем состояние случайности
        // пересоздаем контроллер и моделб чтобы был старт с той же связкой
        GameRandom.random = new DummyRandom(chances, 3); // Старт измененного random с начала
        // ToNearest matches the mode the model generation is expected to use, so both runs resolve
        // to the same rule level.
        var generator2 = new MiniGameTacticalPointsGenerator(generationRuleUri, new TacticalPointsLibrary(libraryUri), ELevelSelectionKind.ToNearest);


        //Проверяем генерацию тактических точек из набора детерминированных данных - об этом будет свидетельствоать повторение тактических точек
        CheckTacticalPointItems(controllerLevel, model.AllNodes, model.TacticalPointItems, generator2, generatedItemKinds);

        // Возвращаем назад случайный генератор
        GameRandom.random = random;
    }

    /// <summary>
    /// Проверка ТТ элементов мини-игры и ТТ в нодах: генератор создает одни и те же точки
    /// при восстановлении - все о'кей. 
    /// </summary>
    /// <param name="level"></param>
    /// <param name="nodes"></param>
    /// <param name="generatedItems"></param>
    /// <param name="generator"></param>
    /// <param name="generatedKinds"></param>
    private static void CheckTacticalPointItems(int level, WaypointNode[] nodes, TacticalPointItem[] generatedItems, MiniGameTacticalPointsGenerator generator, ETacticalPointKind[] generatedKinds)
    {
        var library = (TacticalPointsLibrary)generator.Library;
        var uri = string.Empty;

        var tacticalPointsGeneratedCount = 0;
        var generationIndex = 0;

        var nodesCount = nodes.Length;
        for (var i = 0; i < nodesCount; i++)
        {
            var context = nodes[i].tacticalPointEditorContext;

            var resetted = false; // восстановились ли данные после генерации

            uri = context.tacticalPointUri;

            // генерация из нода
            if (context.isGenerated && context.fromLevel <= level)
            {
                // This call uses up draws in the same order as the model's own generation, so the
                // node order must match.
                uri = generator.GenerateURIWithCustomLevelMatching(level, context.levelMatching);
                resetted = true;
            }

            // ставим ТТ только при заданном URI - так как это обязательный параметр - поменял с resetted на URI
            if (!string.IsNullOrEmpty(uri))
            {
                // проверяем uri сгенерированной тактической точки (для детерминированного)
                Assert.AreEqual(uri, generatedItems[generationIndex++].tacticalPointUri);

                // Сгенерированы в библиотеке ТТ соответствующая ссылка - поэтому проверяем если она была установлена
                if (resetted)
                {
                    Assert.IsTrue(library.IsUriPresent(uri));

                    // проверяем сгенерированные ключи из детерменированного генератора
                    Assert.AreEqual(BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>
                                                        .Instance.CreateModelFromUri(uri).Kind, generatedKinds[tacticalPointsGeneratedCount++]);
                }
            }

        }
    }
    #endregion MiniGameGenerationTests

    #region TacticalPointGenerationTest
    /// <summary>
    /// Проверяем генераци URI тактических точек
    /// </summary>
    [Test]
    public void DefaultTacticalPointUriGeneration()
    {
        // Создаем библиотеку ТТ
        var library = new TacticalPointsLibrary(TacticalPointsDbUnitTestPath);
        var generator = new MiniGameTacticalPointsGenerator(MiniGameRulesUnitTestPath, library);

        // Заменим случайный генератор на детерминированный с заранее заданным массивом
        // это должно нам дать детерминированной результат
        var random = GameRandom.random;

        // выбрать просто случайную тактическую точку - Данный случай проверяем что вероятности применяются корректно
        var priority = 0.4f; // вероятность - класс ShootingPoint - 0.3-0.34 - смотри таблицу :  HospitalContexts.ods
        // The first draw, 0.4, lands on a kind present at level 8. The zeros after it miss every
        // window.
        GameRandom.random = new DummyRandom(new float[] {priority, 0f, 0f });

        // генератор выбирает один TP URI с fallBack в рамках своей таблицы
        var uri = generator.GenerateURI(level: 8);

        // The first call has to return a real point, not the ShootingPoint fallback.
        Assert.IsTrue(!(string.IsNullOrEmpty(uri) || uri == "Database/System/TacticalPoints/Model/ShootingPointContext"));

        uri = generator.GenerateURI(level: 8);
        // A zero draw matches no rule, so the generator falls back to the ShootingPoint context.
        Assert.AreEqual(uri, "Database/System/TacticalPoints/Model/ShootingPointContext");

        // With the fallback turned off, a failed draw gives null.
        Assert.IsTrue(generator.GenerateURI(8, false) == null);

        Assert.AreEqual(BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>
                                                   .Instance.CreateModelFromUri(uri).Kind, ETacticalPointKind.ShootingPoint);

        // Возвращаем назад случайный генератор
        GameRandom.random = random;
    }
    [Test]
    /// <summary>
    /// Generators support different level matching algorithms - check them all
    /// </summary>
    public void DifferentLevelMatchingAlgorithmsTacticalPointUriGeneration()
    {
        // Создаем библиотеку ТТ
        var library = new TacticalPointsLibrary(TacticalPointsDbUnitTestPath);
        var generator = new MiniGameTacticalPointsGenerator(MiniGameRulesUnitTestPath, library);

        // Заменим случайный генератор на детерминированный с заранее заданным массивом
        // это должно нам дать детерминированной результат
        var random = GameRandom.random;

        // Задаем приоритеты для различных процессов выбора уровней
        var priority = 0.4f; // вероятность - класс ShootingPoint - 0.3-0.34 - смотри таблицу :  HospitalContexts.ods

        // Режимы выбора уровней
        // Точный выбор уровня - Exact - возможна ситуация когда не на что сгенировалть ТТ в указанном уровне и поэтому не будет генерироваться ничего
        GameRandom.random = new DummyRandom(new float[] { priority, priority, priority, priority });

        // генератор выбирает один TP URI с fallBack в рамках своей таблицы

        var uri = generator.GenerateURIWithCustomLevelMatching(level: 7, kind: ELevelSelectionKind.Exact);
        // Exact выбирает только те имя уровень  в правилах
        Assert.AreEqual(uri, "Database/System/TacticalPoints/Model/ShootingPointContext");
        Assert.AreEqual(BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>
                                                    .Instance.CreateModelFromUri(uri).Kind, ETacticalPointKind.ShootingPoint);


        // Выбирает ближаший уровень - При абсолютно одинаковом расстоянии выбирается уровнь с одинаковым приоритетом выше - (5 и 7 - 6 выбор!)
        uri = generator.GenerateURIWithCustomLevelMatching(level: 7, kind: ELevelSelectionKind.ToNearest);
        var kind = BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>
                                                    .Instance.CreateModelFromUri(uri).Kind;
        Assert.AreEqual(kind, ETacticalPointKind.Hospital); // здесь могут быть разные точки

        // выбирает уровень больше искомого - 7 уровень выбирает 8
        // в этой ситуации если уровня выше нет вообще  - ТТ не будет сгенерирована
        uri = generator.GenerateURIWithCustomLevelMatching(level: 7, kind: ELevelSelectionKind.ToHigher);
        kind = BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>
                                                    .Instance.CreateModelFromUri(uri).Kind;
        Assert.AreEqual(kind, ETacticalPointKind.Hospital); // здесь могут быть разные точки

        // выбирает уровень меньше - 7 - 2
        // в этой ситуации если не найдены соот-щие узлы ТТ не будет сгенерирована

        uri = generator.GenerateURIWithCustomLevelMatching(level: 7, kind: ELevelSelectionKind.ToLower, provideDefaultUriIfNull: false);
        // Without the default fallback a failed ToLower selection gives null rather than a URI.
        Assert.IsTrue(uri == null);

        // Возвращаем назад случайный генератор
        GameRandom.random = random;
    }

    /// <summary>
    /// Проверяем генераци URI тактических точек
    /// </summary>
    [Test]
    public void TacticalPointUriGeneration()
    {
        // В зависимости от правил библиотека ТТ работает по разному
        // если правила генероавания содержат только точные соответсвия по точкам - проблем нет ТТ должны генерироваться вплоть до последнего пула
        // если правила генерирования содержат Default (2) или указывают выбор ближаших уровней, то могут генериорваться ТТ не с одинаковой плотностью
        // на каждом уровне в независимости что записано в бд

        // в случае если библиотека содержит в себе ТТ соответствующий уровню а в правилах нет точного соответсвия - то генерация проваливается

        // Создаем библиотеку ТТ
        var library = new TacticalPointsLibrary(TacticalPointsDbUnitTestPath);
        var generator = new MiniGameTacticalPointsGenerator(MiniGameRulesUnitTestPath, library);

        // ставим уровень  - можно любой определим количество доступных тактических точек для этого уровня
        var level = 0;
        // Taken before generating, so the final check can subtract what the steps below used up.
        var totalAvailableBeforeDebugging = generator.GetTotalAvailableAmount(level);

        // Тактические точки не используемые в дебаггинге (если бы это было внутри теста - было бы неверно в случае если вы используете таблицу вне UnitTest - нем 0 уровень и там есть все точки)
        var usedKindCount = 0;

        // проверяем каждый типа ТТ что они генерируются необходимое количество раз. 
        // 2 - Укрытие 0 уровня (2 раза - 2 правила) - 2!=2
        var kindCount = 2;
        usedKindCount += kindCount;
        // Each call uses its own deterministic sequence. Tries equal to successes means every draw
        // lands in the kind's window.
        CheckSimpleTpUriGeneration(generator, level, ETacticalPointKind.Shelter, kindCount, kindCount, 0);
        // 1 - Growing Point 0 уровня (1 раз - 1 правило) - 1 !=1
        kindCount = 1;
        usedKindCount += kindCount;
        CheckSimpleTpUriGeneration(generator, level, ETacticalPointKind.BoostPoint, kindCount, kindCount, 0);
        // 1 - Турель 0 уровня (2 раза -1 правило) - 1 !=1
        kindCount = 1;
        usedKindCount += kindCount;
        CheckSimpleTpUriGeneration(generator, level, ETacticalPointKind.Turret, kindCount, kindCount, 0);

        // 0/0 - Кузница 0 уровня (1 раз - 1 правило) - 0/0 - вообще не должно спрашиватся 
        kindCount = 0;
        usedKindCount += kindCount;
        // Forge has 0 available on level 0, so the single try must fail and take nothing.
        CheckSimpleTpUriGeneration(generator, level, ETacticalPointKind.Forge, tries: 1, succcesses: kindCount, failuers: 1);

        // 1 - Growing Point 0 уровня (1 раз - 1 правило) - 1 !=1 - при выставлении неверного 7 - там всегда проваливается !!
        kindCount = 1;
        usedKindCount += kindCount;
        CheckSimpleTpUriGeneration(generator, level, ETacticalPointKind.BoostPoint, kindCount, kindCount, 0);

        // 3 - Укрытие 0 уровня (3 раза - 3 правила) -3 ==3 - при выставлении неверного 7 - там всегда проваливается !!
        kindCount = 3;
        usedKindCount += kindCount;
        CheckSimpleTpUriGeneration(generator, level, ETacticalPointKind.Shelter, kindCount, kindCount, 0);

        // проверяем что общее количество сгенерированных равно тому сколько сгенерировано с самого начала
        Assert.AreEqual(generator.GetTotalAvailableAmount(level), totalAvailableBeforeDebugging - usedKindCount);


        #region Проверка всей таблицы целиком - где есть все уровни полностью и запись соответствует Default (2) случаю
        // библиотека ТТ по прежнему содержит данные в 0 уровне
        // но правила их тасовки предоставляются на всех других уровнях - больше 1 уровня - поэтому проверяем все содержимое мини-игры здесь.

        // Повторяем процесс согласно правилам генерации точек полностью
        generator = new MiniGameTacticalPointsGenerator(MiniGameRulesUnitTestPath, library);
        var totalLevelCount = generator.TotalLevelsCount;

        // Создадим список всех типов ТТ - чтобы определить размер этого списка оставшихся ТТ 
        var allKinds = new List<int>((int[])Enum.GetValues(typeof(ETacticalPointKind)));

        //  По всем возможным правилам должны генерироваться точки - если какая-то точка проваливается имеем различные возможные случаи
        for (var i = 0; i < totalLevelCount; i++)
        {
            // проверяем количество тактических точек - все доступные должны к концу этого цикла откачаться 
            for (var index = 0; index < allKinds.Count; index++)
            {
                var kind = (ETacticalPointKind)allKinds[index];

                // Сколько ТТ этого типа есть на самом деле заведено у нас в библиотеке - на сколько их количество меняется в зависимости от прошлых шагов
                // тут же проверяем не является ли этот тип для удаляемых - если к примеру в библиотеке их нет - то и удалять не нужно 
                var available = library.GetTpCountByKind(kind);

                // Если точка доступна - ожидаем что в этом уровне ее хватит
                // в случае если она отсутствует - заранее определяем количество неверных попыток - их должно быть 0 (за проверку неверных попыток отвечает второй тест)
                var tries = available > 0 ? generator.GetAvailableAmount(i, kind) : 0;

                // с первого уровня библиотека ТТ больше не содержит при этом мы проверяем ранее отсутсвующий или верно сгенерированный объекты
                CheckSimpleTpUriGeneration(generator, i, kind, tries, tries, 0);
            }

            // проверяем что на исходном уровне не осталось доступных ТТ
            Assert.AreEqual(generator.GetTotalAvailableAmount(level), 0);
        }

        #endregion
    }

    /// <summary>
    /// Тестовый случай проверят библиотеку для выбора различных уровней в библиотеке TP
    /// </summary>
    [Test]
    public void TacticalPointUriGenerationWithLevelSelectionRules()
    {
        // Создаем библиотеку ТТ
        var library = new TacticalPointsLibrary(TacticalPointsDbUnitTestPath);
        var generator = new MiniGameTacticalPointsGenerator(MiniGameRulesUnitTestPath, library);

        // ставим уровень  - библиотека ТТ по прежнему содержит данные в 0 уровне
        // но правила их тасовки предоставляются на всех других уровнях 
        // задаем параметры для тестового случая
        var level = 6;
        var kinds = new ETacticalPointKind[5]
        {
           ETacticalPointKind.Shelter,  ETacticalPointKind.Turret, ETacticalPointKind.Hospital, ETacticalPointKind.BoostPoint, ETacticalPointKind.Hospital
        };
        // The test draws five times at level 6. Hospital appears twice, so its two groups of tries
        // add up to 5 from that kind.
        var tires = new int[5] { 2, 1, 1, 1, 4 };
        var succcesses = new int[5] { 2, 1, 1, 0, 4 };
        var fails = new int[5] { 0, 0, 0, 1, 0 };

        // ToNearest  - Выбирает ближаший уровень - При абсолютно одинаковом расстоянии выбирается уровнь с одинаковым приоритетом выше - (5 и 7 - 6 выбор!)   - Фактически плотность одинаковая.       
        CheckUriGenerationWithLevelRules(generator, level, ELevelSelectionKind.ToNearest, kinds, tires, succcesses, fails, 8);

        // ToHigher  - Плотность аналогична  ToNearest но если уровня выше нет - будут брошены исключения соответственно - делаем новый generator
        generator = new MiniGameTacticalPointsGenerator(MiniGameRulesUnitTestPath, library);
        CheckUriGenerationWithLevelRules(generator, level, ELevelSelectionKind.ToHigher, kinds, tires, succcesses, fails, 8);

        // ToLower   - Плотность аналогична  ToNearest но если уровня ниже нет либо нет совсем точек для этого уровня - будут брошены исключения      
        generator = new MiniGameTacticalPointsGenerator(MiniGameRulesUnitTestPath, library);
        succcesses = new int[5] { 0, 0, 0, 0, 0 };
        fails = new int[5] { 2, 1, 1, 1, 4 };
        // ToLower resolves to level 2, which has no available points, so every try fails.
        CheckUriGenerationWithLevelRules(generator, level, ELevelSelectionKind.ToLower, kinds, tires, succcesses, fails,2); // другой уровень
    }

    /// <summary>
    /// Provide checking for special commands depends on lebelKind selected
    /// </summary>
    /// <param name="generator"></param>
    /// <param name="level"></param>
    /// <param name="selectionKind"></param>
    /// <param name="kinds"></param>
    /// <param name="tires"></param>
    /// <param name="succcess"></param>
    /// <param name="fails"></param>
    private static void CheckUriGenerationWithLevelRules(MiniGameTacticalPointsGenerator generator, int level, ELevelSelectionKind selectionKind, 
                                                         ETacticalPointKind[] kinds, int[] tires, int[] succcesses, int[] fails, int selectedLevel)
    {
        // проверяем что уровень выбирается согласно указанному типу
        var toLevel = generator.GetValidLevel(level, selectionKind);
        // The expected level is asserted first, so a wrong level choice is reported before any
        // generation mismatch.
        Assert.AreEqual(toLevel, selectedLevel);

        // Taken before generating, so the remaining count on the chosen level can be checked
        // against the successes.
        var while2LevelTotalAvailable = generator.GetTotalAvailableAmount(toLevel);
        // количество доступных точек в конечном итоге уменьшается - соответсвенно считаем сколько точек сгенерировалось в этом тесте и в конце проверяем остатки
        var generatedCount = 0;
        for (int i = 0, n = kinds.Length; i < n; i++)
        {
            var kindSucccesses = succcesses[i];
            generatedCount += kindSucccesses;

            CheckSimpleTpUriGeneration(generator, level, kinds[i], tires[i], kindSucccesses, fails[i], useSlectionRules: true, selectionKind: selectionKind);
        }

        // Проверка общего количество ТТ на выбранном уровне после генерации соотвтествует тому что было до нее минус сколько генерировалось
        Assert.AreEqual(generator.GetTotalAvailableAmount(toLevel), while2LevelTotalAvailable - generatedCount);
    }

    /// <summary>
    /// Проверка генерации TacticalPoint URI используя простую схему - генератор  - обьект (тип точки) - попытка
    /// </summary>
    /// <param name="generator"></param>
    /// <param name="level"></param>
    /// <param name="kind"></param>
    /// <param name="tries"></param>
    /// <param name="succcesses"></param>
    /// <param name="failuers"></param>
    /// <param name="useSlectionRules">Использовать правила выбора уровня? (соотвтетсвенно и переменная selectionKind)</param>
    /// <param name="selectionKind">Тип правила выбора уровня</param>
    private static int CheckSimpleTpUriGeneration(MiniGameTacticalPointsGenerator generator, int level, ETacticalPointKind kind, int tries, int succcesses, int failuers, bool useSlectionRules =  false, ELevelSelectionKind selectionKind = ELevelSelectionKind.Exact)
    {
        // временно меняем правило
        var prevSelectionKind = generator.LevelSelectionKind;
        // The mode is set even when useSlectionRules is false. In that case the default Exact mode
        // applies, so the generation below follows the requested level as given.
        generator.LevelSelectionKind = selectionKind;

        // The statistics must be read from the level the generator will actually draw from. With
        // selection rules this can differ from the level that was asked for.
        var actualLevel = useSlectionRules ? generator.GetValidLevel(level, selectionKind) : level;
        var probability = generator.GetProbability(actualLevel, kind); // вероятность или 0 либо 1

        // общее количество доступных точек на этом уровне
        var availableTotal = generator.GetTotalAvailableAmount(actualLevel);
        var available = generator.GetAvailableAmount(actualLevel, kind);

        // подготавливаем детерминизм в зависимости от вероятности и правил создания ТТ
        var random = GameRandom.random;

        // Has one slot per try and stays all zeros unless the kind has a positive probability.
        // Fill writes worstValue into the first successes slots, so the later draws are 0 and fall
        // outside the kind's window, which makes them the expected failures.
        var tempWorst = new float[tries]; // плохой детерменизм - все по нулям
        // With zero probability the generator has nothing of this kind on the level, so every try
        // is expected to fail and the zero draws are kept.
        if (probability > 0) // 0 - значит никогда не должно было быть сгенерировано а вероятность и точки должны отсутствовать
        {
            // Aims the draw at the middle of the kind's window, which starts at its gap and is
            // probability wide. Example for level 8 Shed: gap 0.5, probability 0.4, so the draw is
            // 0.7, inside 0.5 to 0.9.
            var worstValue = generator.GetProbabilityGap(actualLevel, kind) + (probability / 2);
            ArrayHelper.Fill(tempWorst, worstValue, succcesses);
        }

        // Each call builds a fresh sequence, so every check starts from the first value whatever
        // earlier checks consumed.
        GameRandom.random = new DummyRandom(tempWorst); // начинаем с одного и того же начала каждый раз


        var realSuccesses = 0; // сколько точек было сгенерировано на самом деле
        var realFailures = 0; // сколько не точек
        // Тактические точки не используемые в дебаггинге (если бы это было внутри теста - было бы неверно в случае если вы используете таблицу вне UnitTest - нем 0 уровень и там есть все точки)
        for (var index = 0; index < tries; index++)
        {
            // сгенерируем tp до количествам из библиотеки
            var uri = generator.GenerateURIWithDefaultLevelMatching(level);

            // An empty URI and the ShootingPoint context both count as failures. The ShootingPoint
            // context is the URI the generator hands back when the kind is absent from the
            // unit-test library.
            if (!(string.IsNullOrEmpty(uri) || uri == "Database/System/TacticalPoints/Model/ShootingPointContext")) // тип которого у нас нет в библиотек 
            {
                Assert.AreEqual(BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>
                                                        .Instance.CreateModelFromUri(uri).Kind, kind);
                realSuccesses++;
            }
            else // точка неверная - уменьшаем счетчик
            {
                realFailures++;
            }
        }

        // Смотрим что успешных отработанных точек было верное количество
        Assert.AreEqual(realSuccesses, succcesses);
        Assert.AreEqual(realFailures, failuers);

        // Также смотрим что у нас осталось в библиотеке ТТ
        Assert.AreEqual(generator.GetTotalAvailableAmount(actualLevel), availableTotal - realSuccesses); // общее
        Assert.AreEqual(generator.GetAvailableAmount(actualLevel, kind), available - realSuccesses); // данного типа

        GameRandom.random = random;

        // Restores the caller's selection mode because the generator instance is reused across
        // checks.
        generator.LevelSelectionKind = prevSelectionKind; // вернули прошлое правило
        return realSuccesses;
    }

    #endregion //TacticalPointGenerationTest
}
