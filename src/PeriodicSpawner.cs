/*
 * While enabled, spawns an active copy of a prefab at once and then every period seconds, at a
 * random point within radius and with a random rotation; count totals all spawns.
 */
using UnityEngine;
using System.Collections;

public class PeriodicSpawner : MonoBehaviour {
    public GameObject objectToSpawn;
    public float period = 2;
    public float radius = 1;
    public int count;
    

    void OnEnable() {
        StartCoroutine(Go());
    }

    void OnDisable() {
        StopAllCoroutines();
    }

    IEnumerator Go() {
        while(true) {
            Instantiate(objectToSpawn, transform.position + Random.insideUnitSphere * radius, Random.rotation).SetActive(true);
            count++;
            yield return new WaitForSeconds(period);
        }
    }
}
