/*
 * Component holding a TenderContext through BaseHolder, with no members of its own.
 */
using UnityEngine;

public class TenderHolder : BaseHolder<TenderContext> 
{
}
