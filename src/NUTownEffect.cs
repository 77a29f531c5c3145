/*
 * A short-lived floating text and icon shown over a town on screen. CreateView instantiates the
 * prefab under a root, fills its img and txt children and leaves it hidden. Each Update then shows
 * it, counts its life down by real frame time, fades it along a curve and lifts it above the town
 * position, returning true when finished so the caller can call DeleteView. CreateView must run
 * before Update, which uses the components it stores.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class NUTownEffect
{
    public NUTownEffect(string text, Sprite icon = null)
    {
        Text = text;
        Icon = icon;
        // The lifetime starts from the shared GUI setting, which Update also uses to normalize
        // progress.
        LifeTime = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.townEffectLifeTime;
    }

    public string Text { get; private set; }

    public Sprite Icon { get; private set; }

    public float LifeTime { get; private set; }

    public CanvasGroup CanvasGroup { get; private set; }

    public RectTransform RectTransform { get; private set; }

    public bool IsFinished
    {
        get { return LifeTime <= 0; }
    }

    public bool Update(Vector3 townPos)
    {
        if (!RectTransform.gameObject.activeSelf)
            RectTransform.gameObject.gameObject.SetActive(true);

        var context = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context;
        float dt = Game.RealDeltaTime;

        LifeTime -= dt;
        // Raises a negative remainder to zero, so IsFinished holds and progress ends at 1.
        LifeTime = Mathf.Clamp(LifeTime, 0f, LifeTime);

        // Progress runs from 0 to 1; for example, a 2 second lifetime with 1.5 left gives 0.25.
        float time = 1f - LifeTime / context.townEffectLifeTime;

        CanvasGroup.alpha = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.townEffectCurve.Evaluate(time);
        Vector3 pos = RectTransform.position;
        // The effect sits 100 units right of and above the town point and rises by
        // townEffectYOffset times progress.
        pos.x = townPos.x + 100;
        pos.y = townPos.y + context.townEffectYOffset * time + 100;
        RectTransform.position = pos;

        return IsFinished;
    }

    public void CreateView(Transform root, Vector3 pos)
    {
        var context = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context;
        Transform iconRoot = Object.Instantiate(context.PrefTownEffectIcon).transform;
        iconRoot.transform.SetParent(root, false);
        iconRoot.localScale = Vector3.one;

        CanvasGroup = iconRoot.GetComponent<CanvasGroup>();
        RectTransform = iconRoot.GetComponent<RectTransform>();
        var imgIcon = iconRoot.FindChild("img").GetComponent<UnityEngine.UI.Image>();
        // Falls back to the money icon when none was given.
        imgIcon.sprite = Icon ?? context.MoneyIcon;
        var txtIcon = iconRoot.FindChild("txt").GetComponent<UnityEngine.UI.Text>();
        txtIcon.text = Text;

        RectTransform.position = pos;

        // Hidden until the first Update.
        iconRoot.gameObject.SetActive(false);
    }

    public void DeleteView()
    {
        Object.Destroy(CanvasGroup.gameObject);
    }
}
