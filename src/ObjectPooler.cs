using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This script is an object pooler, that instantiates a certain
/// amount of objects to be used by the program to avoid the performance
/// inpact that instantiating objects might bring.
/// </summary>
public class ObjectPooler : Singleton<ObjectPooler>
{
    private ObjectPooler objectPoolerInstance;

    public Dictionary<string, Queue<GameObject>> poolDictionary;

    [SerializeField]
    private ObjectPool[] allPools;

    [System.Serializable]
    public class ObjectPool
    {
        public int size;
        public GameObject objectReference;
        public string parentTag;
    }

    private void Start()
    {
        poolDictionary = new Dictionary<string, Queue<GameObject>>();

        foreach (ObjectPool objPool in allPools)
        {
            Queue<GameObject> queue = new Queue<GameObject>();
            for(int i = 0; i < objPool.size; i++)
            {
                GameObject obj = Instantiate(objPool.objectReference);
                obj.transform.SetParent(GameObject.Find(objPool.parentTag).transform);
                obj.SetActive(false);
                queue.Enqueue(obj);
            }
            poolDictionary.Add(objPool.parentTag, queue);
        }
    }

    public GameObject SpawnFromPool(string tag, Vector3 position, Quaternion rotation)
    {
        GameObject objectToSpawn = poolDictionary[tag].Dequeue();
        objectToSpawn.SetActive(true);
        objectToSpawn.transform.position = position;
        objectToSpawn.transform.rotation = rotation;

        poolDictionary[tag].Enqueue(objectToSpawn);

        return objectToSpawn;
    }

}
