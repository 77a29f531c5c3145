/*
 * Serializable ItemContext subtype that adds no members of its own.
 */
using System;

[System.Serializable]
public class QuestItemContext : ItemContext {
}
