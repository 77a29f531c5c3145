/*
 * Empty serializable base class for the carriage and character modifier contexts.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class BaseModifiersContext
{
}
