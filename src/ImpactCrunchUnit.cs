/*
 * Holds a rigidbody reference hidden from the inspector and a mass setting.
 */
using UnityEngine;

public class ImpactCrunchUnit : MonoBehaviour {
    [HideInInspector]
    public Rigidbody body;
    public float mass = 1;


	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
