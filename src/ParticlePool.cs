/*
 * Reuses particle systems per prefab resource path so repeated effects don't instantiate new
 * copies. Play asks GetParticleSystem for a stopped system from that path's list, and when none is
 * free it creates one from Resources and adds it to the list, then places and starts it. New
 * instances are parented under one shared root object, which DestroyInstance removes along with
 * whatever is still under it.
 */
using UnityEngine;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public class ParticlePool : Singleton<ParticlePool>
{
	/// <summary>
	/// Created lazily by the first Create call and shared by all pools.
	/// </summary>
	private static Transform _rootTransform;
	private readonly Dictionary< string, List< ParticleSystem > > _pools = 
		new Dictionary< string, List< ParticleSystem > >();

	private ParticleSystem Create( string inPrefabPath )
	{
		Object prefab = Resources.Load( inPrefabPath, typeof( GameObject ) );
		GameObject go = ( GameObject )Object.Instantiate( prefab );
		if ( _rootTransform == null )
		{
			_rootTransform = new GameObject( "ParticlesRoot" ).transform;
		}
		go.transform.parent = _rootTransform;
		
		ParticleSystem ps = go.GetComponent< ParticleSystem >();
		return ps != null ? ps : null;
	}
	
	private static bool TryGetUnused( List< ParticleSystem > pool, out ParticleSystem ps )
	{		
		// Walks backwards so RemoveAt on a destroyed entry does not shift entries still to be
		// visited; a stopped system counts as free.
		for ( int i = pool.Count - 1; i > -1; i-- )
		{
			ps = pool[ i ];
			if ( ps != null )
			{
				if ( ps.isStopped )
				{
					return true;
				}
			}
			else
			{
				pool.RemoveAt( i );
			}
		}
		
		ps = null;
		return false;
	}
	
	private ParticleSystem GetParticleSystem( string inPrefabPath )
	{
		List< ParticleSystem > pool;
		if ( ! this._pools.TryGetValue( inPrefabPath, out pool ) )
		{
			pool = new List< ParticleSystem >();
			this._pools.Add( inPrefabPath, pool );
		}

		ParticleSystem ps;
		if ( !TryGetUnused( pool, out ps ) )
		{
			ps = Create( inPrefabPath );
			pool.Add( ps );
		}

		return ps;
	}

	public void Play( string inPrefabPath, Transform inParent, Vector3 inPosition, Quaternion inRotation )
	{
		ParticleSystem ps = this.GetParticleSystem( inPrefabPath );
		ps.transform.parent = inParent;
		ps.transform.localPosition = inPosition;
		ps.transform.localRotation = inRotation;
		ps.Play();
	}

	public void Play( string inPrefabPath, Vector3 inPosition, Quaternion inRotation )
	{
		ParticleSystem ps = this.GetParticleSystem( inPrefabPath );
		ps.transform.parent = _rootTransform;
		ps.transform.position = inPosition;
		ps.transform.rotation = inRotation;
		ps.Play();
	}

	protected override void DestroyInstance()
	{
		if ( _rootTransform != null )
		{
			Object.DestroyImmediate( _rootTransform.gameObject );
			_rootTransform = null;
		}
	}
}
