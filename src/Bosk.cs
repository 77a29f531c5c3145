using UnityEngine;

/// <summary>
/// A grove on the world map. Rebuld plants its trees anew: treeCount copies of the tree prefabs,
/// each at a random point within radius around the grove.
/// </summary>
public class Bosk : MonoBehaviour
{
    public GameObject[] treePrefabs;
    public int treeCount = 10;
    public float radius = 5f;

    public void Rebuld()
    {
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Destroy(transform.GetChild(i).gameObject);
        }

        if (treePrefabs == null || treePrefabs.Length == 0)
        {
            return;
        }

        for (int i = 0; i < treeCount; i++)
        {
            GameObject prefab = treePrefabs[Random.Range(0, treePrefabs.Length)];
            float angle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
            // The square root spreads the trees evenly over the area rather than at the center.
            float distance = radius * Mathf.Sqrt(Random.Range(0f, 1f));

            GameObject tree = Instantiate(prefab);
            tree.transform.SetParent(transform, false);
            tree.transform.localPosition = new Vector3(Mathf.Sin(angle) * distance, 0f, Mathf.Cos(angle) * distance);
        }
    }
}
