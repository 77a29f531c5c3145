/*
 * Shows a credits dialog whose rows come from SpecialModifiers.Context.credits and scroll upward
 * in a loop. Show builds the rows on the first showing and rewinds the content on later ones, and
 * Update moves the content every frame and snaps it back once it has scrolled past its parent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One credits entry; an empty right side makes a single centred row.
/// </summary>
[System.Serializable]
public class CreditsRow
{
    public string left;
    [Multiline]
    public string right;
}

public class NUCredits : NUDialog<NUCredits>
{
    public NUCreditsRow rowTemplate;
    public VerticalLayoutGroup txtContent;
    /// <summary>
    /// Upward movement of the content per second, in world units of position.y.
    /// </summary>
    public float speed = 1f;

    private readonly List<NUCreditsRow> _rows = new List<NUCreditsRow>();
    /// <summary>
    /// Start position of the content, recorded once the rows are built and reused for each rewind.
    /// </summary>
    private Vector3 _initialPos;
    
    #region Mono
    
    private void Awake()
    {
    }

    public override void Show(bool show = true)
    {
        if (show)
        {
            SetDialogLocalizedCaption("Creators of Bounty Train".Localize(ELCategory.GameLogic));
            _prepareRows();
        }

        base.Show(show);
        // Comes after base.Show, which stops timeline advance whenever the visibility changes.
        Game.ResumeTime();
    }

    private NUCreditsRow _createRow(string left, string right)
    {
        var newRow = Instantiate(rowTemplate);
        newRow.gameObject.SetActive(true);
        newRow.transform.SetParent(rowTemplate.transform.parent);
        newRow.transform.localScale = new Vector3(1, 1, 1);

        // When right is null or empty, the left text goes to the centre field and only the right
        // field stays empty.
        if (string.IsNullOrEmpty(right))
            newRow.center.text = left;
        else
            newRow.left.text = left;

        newRow.right.text = right;

        return newRow;
    }

    /// <summary>
    /// Scales the rect size by lossyScale and flips y against the screen height, e.g. position.y
    /// 1000 on a 1080-high screen gives y 80.
    /// </summary>
    public static Rect RectTransformToScreen(RectTransform transform)
    {
        Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
        var rect = new Rect(transform.position.x, Screen.height - transform.position.y, size.x, size.y);
        return rect;
    }

    private void Update()
    {
        var pos = txtContent.transform.position;
        var trans = txtContent.GetComponent<RectTransform>();
        var rect = NUToolTip.GetScreenRect(trans);

        var trans2 = txtContent.transform.parent.GetComponent<RectTransform>();
        var rect2 = NUToolTip.GetScreenRect(trans2);

        // Once the content rect's y passes its parent's y + height, the content jumps back to its
        // start, so the credits loop.
        if (rect.y > rect2.y + rect2.height) {
            pos = _initialPos;
        }

        pos.y += Time.deltaTime * speed;
        txtContent.transform.position = pos;
    }

    #endregion

    #region Functions

    private void _prepareRows()
    {
        var rows = SpecialModifiers.Context.credits;
        // Rows are built only once; a later Show only rewinds the content.
        if (_rows.Count == 0)
        {
            foreach (var row in rows)
            {
                var r = _createRow(row.left, row.right);
                _rows.Add(r);
            }
            _initialPos = txtContent.transform.position;
        }
        else
        {
            txtContent.transform.position = _initialPos;
        }
    }

    #endregion

    public void OnClickHomeURL()
    {
        Application.OpenURL(SpecialModifiers.Context.urlFacebook);
    }
}
