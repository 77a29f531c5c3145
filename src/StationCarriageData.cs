/*
 * Holds the carriage type, count and price modifier stocked at a station.
 */
using System;
using System.Xml.Serialization;


[Serializable]
public class StationCarriageData : IEquatable<StationCarriageData> {

	public int carriageTypeId;
	public sbyte count;
	public float basePriceModifier = 1f;

	public StationCarriageData() { }
		
	public bool Equals(StationCarriageData other)
	{
		// Only the type id decides equality; count and price modifier are ignored.
		return carriageTypeId == other.carriageTypeId;
	}
}
