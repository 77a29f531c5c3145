/*
 * Serializable inspector settings for a town economy type: how many goods kinds it produces and
 * consumes, their rate ranges, a cap on kinds and a base-price increment rate.
 */
using UnityEngine;
using System;

[Serializable]
public class EconomyType
{
	[Range(0.0f, 5.0f)]
	public int produceGoods = 0;
	[Range(0.0f, 5.0f)]
	public int consumeGoods = 0;

	[MinMaxRange(-2.0f, 2.0f, 1)]
	public MinMaxRange consumeRate;
	[MinMaxRange(-2.0f, 2.0f, 1)]
	public MinMaxRange produceRate;

    [Range( 0.0f, 13.0f )]
    public int maxKindGoods = 13;

    [Range(0.0f, 2.0f)]
    public float DependBasePriceByIncrementRate = 0.1f;

	public EconomyType()
	{
	}

    public MinMaxRange NeutralRate
	{
        get { return new MinMaxRange(consumeRate.max, produceRate.min); }
	}
}
