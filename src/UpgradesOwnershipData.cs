/*
 * Serializable type with no fields or members of its own.
 */
using System;
using System.Xml.Serialization;


[Serializable]
public class UpgradesOwnershipData {


}
