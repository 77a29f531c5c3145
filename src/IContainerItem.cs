/*
 * Tradeable item that holds other items as a list of ints, within mass and count limits, and
 * raises OnUpdate.
 */
using System.Collections.Generic;
using System;

public interface IContainerItem : ITradeable, IItemHoldable, IItemable, IStackable
{
    event Action OnUpdate;
	List<int>	 Items						{ get; }
	bool		 DestroyIfEmpty				{ get; set; }
	float		 MaxMass					{ get; }
	int			 MaxItems					{ get; }
}
