/*
 * Keeps 36 prebuilt tile objects under the TileObjectPool transform and hands them out and takes
 * them back in first-in, first-out order, locking the queue for both calls.
 */
using System.Collections.Generic;
using UnityEngine;

public class TileObjectPool : MonoBehaviour
{
    public static TileObjectPool instance;
    private Transform tileObjectPool;
    private int size = 36;
    public GameObject prefab;
    private Queue<GameObject> pool = new Queue<GameObject>();

    void Awake()
    {
        instance = this;
        tileObjectPool = GameObject.Find("TileObjectPool").GetComponent<Transform>();
        // Each copy starts with zero sizeDelta so it takes no layout space while pooled.
        for (int i = 0; i < size; i++)
        {
            GameObject newPrefab = Instantiate(prefab);
            (newPrefab.transform as RectTransform).sizeDelta = PublicInfo.zeroSizeDelta;
            newPrefab.transform.SetParent(tileObjectPool, false);
            pool.Enqueue(newPrefab);
        }
    }

    public GameObject TakeFromPool(Transform parent)
    {
        lock(pool)
        {
            // Dequeue throws once every object is taken, because the pool never grows.
            GameObject go = pool.Dequeue();
            go.transform.SetParent(parent.transform , false);
            return go;
        } 
    }

    /// <summary>
    /// A returned object keeps its current parent; only its size is reset to zero.
    /// </summary>
    public void BackToPool(GameObject go)
    {
        lock(pool)
        {
            (go.transform as RectTransform).sizeDelta = PublicInfo.zeroSizeDelta;
            pool.Enqueue(go);
        }
    }    
}
