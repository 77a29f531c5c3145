/*
 * Shows a big item's health on a bar and through UpdateColors, and spawns scattered explosions
 * when its hp reaches zero.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class BigItemView : ItemView<BigItem, BigItemContext>
{
	private ItemHpBar _hpBar;
	MeshRenderer[] _renderers;

	public override void InitView(BigItem item, BigItemContext context)
	{
		base.InitView(item, context);
		item.OnHpChanged += OnHpChanged;

		_renderers = transform.GetComponentsInChildren<MeshRenderer>(true);
		_hpBar = ItemHpBar.Create(transform);
		// The bar takes hp as a fraction of base hp and stays hidden while the item is at full
		// health.
		_hpBar.SetHP(item.Hp / item.BaseHp);
		_hpBar.Visible = Model.Hp < Model.BaseHp;
	}

	private void OnHpChanged(float newHp, bool isCritical)
	{
		UpdateColors(Model.Hp / Model.BaseHp, _renderers);
		if (_hpBar != null)
		{
			_hpBar.SetHP(Model.Hp / Model.BaseHp);
			_hpBar.Visible = Model.Hp < Model.BaseHp;
		}

		if (Model.Hp <= 0f)
		{
			var model = Model;
			if (model != null && Model.IsExplodable && !string.IsNullOrEmpty(Model.ExplosionEffectURI))
			{
				// Random.Range with ints excludes the maximum, so 4 to 8 explosions spawn. Each
				// one lands within ±4 on x and ±2 on z around lastPosition, rotated by
				// lastRotation.
				var explosionCount = Random.Range(4, 9);

				for (int i = 0; i < explosionCount; i++)
				{
					var pos = new Vector3(Random.Range(-4f, 4f), 0, Random.Range(-2f, 2f));
					Singleton<ParticlePool>.instance.Play(Model.ExplosionEffectURI, lastPosition + lastRotation * pos, Random.rotation);
				}
			}
		}
	}

	/// <summary>
	/// Removes the bar and unsubscribes from hp changes before the base teardown runs.
	/// </summary>
	protected override void OnDestroyView()
	{
		if (_hpBar != null)
		{
			Destroy(_hpBar.gameObject);
		}

		if (Model != null)
		{
			Model.OnHpChanged -= OnHpChanged;
		}

		base.OnDestroyView();
	}

}
