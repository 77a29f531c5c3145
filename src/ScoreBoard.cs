/*
 * Serializable score-board entry holding a name, id, score, mark type with day mark and a sandbox
 * flag; the copy constructor duplicates every field of another entry.
 */
using System;
using UnityEngine;

[Serializable]
public class ScoreBoard
{
    public string name;
    public string id;

    [HideInInspector]
    public long score;

    public EMarkType markType;
    public float dayMark;

    public bool sandbox;

    public ScoreBoard()
    {
    }

    public ScoreBoard(ScoreBoard other)
    {
        name = other.name;
        id = other.id;
        score = other.score;
        markType = other.markType;
        dayMark = other.dayMark;
        sandbox = other.sandbox;
    }

    public enum EMarkType
    {
        OnTime,
        OnVictory
    }
}
