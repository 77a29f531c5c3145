/*
 * Gives each subclass a lazily created static instance whose context object comes from a prefab
 * under Resources. The first Context or GetContextHolder read builds the instance with new
 * TSelf(), loads the prefab at DbPath, takes the holder component's context field and passes it to
 * LoadInternal. Fini runs UnloadInternal and clears the instance, so the next read loads and
 * initializes again.
 */
using System;
using UnityEngine;

public abstract class BaseSpecialModifiers<TSelf, TContextHolder, TContext>
	where TSelf : BaseSpecialModifiers<TSelf, TContextHolder, TContext>, new()
	where TContextHolder : BaseSpecialModifiersContextHolder<TContext>
	where TContext : BaseSpecialModifiersContext 
{
	
	/// <summary>
	/// Stays null until the first Context or GetContextHolder read and again after Fini.
	/// SetUnitTestContext also assigns it.
	/// </summary>
	private static TSelf _instance;
	protected abstract string DbPath { get; }
	protected TContext _context;



	/// <summary>
	/// Makes sure the instance exists, as Context does, then loads the DbPath prefab again and
	/// returns its holder component rather than the cached context.
	/// </summary>
	public static TContextHolder GetContextHolder()
	{
		if (BaseSpecialModifiers<TSelf, TContextHolder, TContext>._instance == null)
		{
			BaseSpecialModifiers<TSelf, TContextHolder, TContext>._instance = new TSelf();
			BaseSpecialModifiers<TSelf, TContextHolder, TContext>._instance._context = 
				BaseSpecialModifiers<TSelf, TContextHolder, TContext>._instance.LoadContext();
		}

		TContextHolder holder = ((GameObject)Resources.Load(BaseSpecialModifiers<TSelf, TContextHolder, TContext>._instance.DbPath)).GetComponent<TContextHolder>();
		return holder;
	}

	private TContext LoadContext()
	{
		TContext context = ((GameObject)Resources.Load(this.DbPath)).GetComponent<TContextHolder>().context;
		this.LoadInternal(context);
		return context;
	}

	protected virtual void LoadInternal(TContext context)
	{
	}

	protected virtual void UnloadInternal(TContext context)
	{
	}

	public static TContext Context
	{
		get 
		{
			if (BaseSpecialModifiers<TSelf, TContextHolder, TContext>._instance == null)
			{
				BaseSpecialModifiers<TSelf, TContextHolder, TContext>._instance = new TSelf();
				BaseSpecialModifiers<TSelf, TContextHolder, TContext>._instance._context = 
					BaseSpecialModifiers<TSelf, TContextHolder, TContext>._instance.LoadContext();
			}

			return BaseSpecialModifiers<TSelf, TContextHolder, TContext>._instance._context;
		}
	}

	/// <summary>
	/// Puts the given context on a fresh instance without calling LoadInternal. It also skips
	/// UnloadInternal on any instance it replaces.
	/// </summary>
	public static void SetUnitTestContext(TContext context)
	{
		BaseSpecialModifiers<TSelf, TContextHolder, TContext>._instance = new TSelf();
		BaseSpecialModifiers<TSelf, TContextHolder, TContext>._instance._context = context;

	}

	/// <summary>
	/// Does nothing when no instance exists.
	/// </summary>
	public static void Fini()
	{
		if (BaseSpecialModifiers<TSelf, TContextHolder, TContext>._instance != null)
		{
			BaseSpecialModifiers<TSelf, TContextHolder, TContext>._instance.UnloadInternal(BaseSpecialModifiers<TSelf, TContextHolder, TContext>._instance._context);
			BaseSpecialModifiers<TSelf, TContextHolder, TContext>._instance = null;
		}
	}
}

[Serializable]
public class BaseSpecialModifiersContext
{

}

public abstract class BaseSpecialModifiersContextHolder<TContext> : MonoBehaviour
	where TContext : BaseSpecialModifiersContext
{
	public TContext context;
}
